-- The ids of the export's courses (CourseId: the full or diff selection) into the session's table ITEM_TEMP_EXPORT
BEGIN
DELETE FROM ITEM_TEMP_EXPORT;
INSERT INTO ITEM_TEMP_EXPORT (CourseId) @CourseId;
END;
