select KOMMUNIKATION_DATA.* from KOMMUNIKATION_DATA
inner join ADRESSEN on ADRESSEN.ADRESSEN_ID = KOMMUNIKATION_DATA.SID
where isnull(ADRESSEN.GELOESCHT, 0) = 0
and ((isnull(@LastName, '') <> '' and lower(ADRESSEN.NAME) = lower(@LastName))
    or (isnull(@SearchString, '') <> '' and lower(ADRESSEN.NAME) like lower(concat('%', @SearchString, '%'))))
