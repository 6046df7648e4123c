-- The lecturer's note on the course date (:date_id)
UPDATE KURSTAGE SET TEXT = :note WHERE ID = :date_id
