select ADRESSEN.* from ADRESSEN
where isnull(ADRESSEN.GELOESCHT, 0) = 0
and (
    (isnull(@LastName, '') <> '' and lower(ADRESSEN.NAME) = lower(@LastName)
        and (isnull(@FirstName, '') = '' or lower(ADRESSEN.VORNAME) = lower(@FirstName))
        and (isnull(@PostalCode, '') = '' or ADRESSEN.PLZ = @PostalCode))
    or (isnull(@SearchString, '') <> '' and (lower(ADRESSEN.NAME) like lower(concat('%', @SearchString, '%'))
        or lower(ADRESSEN.VORNAME) like lower(concat('%', @SearchString, '%'))
        or lower(ADRESSEN.EMAIL) like lower(concat('%', @SearchString, '%'))))
)
