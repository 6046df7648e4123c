select ERTRAG2KURS.ERTRAG2KURS_ID as Id, ERTRAG2KURS.KURS_ID as CourseId, ERTRAG.ERTRAG_BEZ as Description,
    ERTRAG2KURS.PREIS * isnull(ERTRAG2KURS.EBAS, 1) as RegularFee, 0 as Reduction, 1 as Quantity,
    case when exists (select 1 from ERTRAG2TEILERM where ERTRAG2TEILERM.ERTRAG_ID = ERTRAG.ERTRAG_ID) then 1 else 0 end as DiscountApplicable,
    ERTRAG2KURS.MWST_SATZ * 100 as TaxPercentage, ERTRAG.ERTRAG_TYP as Kind, ERTRAG2KURS.DATUM as Maturity,
    ERTRAG.KST as CostCenter, ERTRAG.KT as CostObject, ERTRAG.ERTRAG_ID as FeeTemplateId
from ERTRAG2KURS
inner join ERTRAG on ERTRAG.ERTRAG_ID = ERTRAG2KURS.ERTRAG_ID and ERTRAG.ertrag_neutral = 'N'
where ERTRAG2KURS.KURS_ID in (@CourseId) and ERTRAG2KURS.STATUS = 'Zugeordnet'
order by ERTRAG2KURS.KURS_ID, ERTRAG2KURS.LFD, ERTRAG2KURS.ERTRAG2KURS_ID
