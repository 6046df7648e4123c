update TERMINE set INFO = @note where ID = @date_id
