namespace cyvivan.Connect.Privoria.Entities
{
    using System;
    using System.Text.RegularExpressions;

    using ServiceModel;
    using ServiceInterface;

    using ServiceStack;
    using ServiceStack.OrmLite;

    /// <summary>
    /// Helper methods for handling PRIVORIA attended entites.
    /// </summary>
    public static class EntityExtensions
    {
        /// <summary>
        /// Gets the attendee or member sort key. It's simply the xNAME_NR.
        /// </summary>
        /// <param name="teiln">The teiln.</param>
        /// <returns>System.String.</returns>
        public static string GetSortKey(this IPerson teiln)
        {
            // Two spaces separate last and first name, and the result is upper-cased so sort keys
            // compare without regard to case.
            return "{0}  {1}_{2}".Fmt(teiln.NAME, teiln.VORNAME, teiln.NR)
                                 .ToUpper();
        }

        /// <summary>
        ///  Extracts numbers (0-9) from the specified input.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>System.String.</returns>
        public static string ExtractNumbers(this string input)
        {
            // Every non-digit is removed. Example: "+49 (30) 12-34" gives "49301234". Null or
            // empty input gives an empty string.
            return (!string.IsNullOrEmpty(input)) ? Regex.Replace(input, "[^\\d]", "") : string.Empty;
        }

        /// <summary>
        /// Finds the gender definition in HLVORNAMEN based on the provided first name and maps it.
        /// </summary>
        /// <param name="dbContext">The database context.</param>
        /// <param name="firstName">Name of the first.</param>
        /// <returns>System.String.</returns>
        public static string LookUpGender(this IOrmLiteDbContext dbContext, string firstName)
        {
            firstName.ThrowIfNullOrEmpty("firstName");

            // Exact match on the trimmed first name; when no row or no gender is found the result
            // is an empty string.
            var o = dbContext.Connection.Single<HLVORNAMEN>(x => x.Vorname == firstName.Trim());
            return (o != null && !string.IsNullOrEmpty(o.Geschlecht)) ? o.Geschlecht : string.Empty;
        }

        /// <summary>
        /// Gets the gender and salutation information based on the available informatin in the person and compares
        /// the specified IPerson or the person from the database for change. This will ensure that RGRUPPEN can
        /// properly reflect money collecting by gender and salutation. In any case the gender information will be
        /// ensured according to the available HLVORNAMEN data.
        /// </summary>
        /// <param name="teilOrDoz">The teil or doz.</param>
        /// <param name="p">The person to be mapped.</param>
        /// <param name="globalInfos">The global infos.</param>
        public static void SetGenderAndSalutation(this IPerson teilOrDoz, Person p, GlobalInfos globalInfos)
        {
            // The old gender is read before it is overwritten, so a gender change can be detected
            // further down.
            string currentGeschlecht = teilOrDoz.GESCHLECHT?.ToUpper();

            // Map gender.
            teilOrDoz.GESCHLECHT = UserAccountMapping.Truncate(p?.Gender, 1).ToUpper().MapGenderToPrivoria(true);

            // Any change in gender, name or title forces the salutation to be rebuilt rather than
            // reusing p.Salutation. p is dereferenced here without a null check.
            bool salutationNeedsCalc = !string.Equals(teilOrDoz.GESCHLECHT, currentGeschlecht, StringComparison.OrdinalIgnoreCase)
                                       || !string.Equals(teilOrDoz.NAME, p.LastName)
                                       || !string.Equals(teilOrDoz.VORNAME, p.FirstName)
                                       || !string.Equals(teilOrDoz.NAME_TITEL, p.Title);

            var geschlinfo = !string.IsNullOrWhiteSpace(teilOrDoz.GESCHLECHT) ? globalInfos.GetGenderInfo(teilOrDoz.GESCHLECHT) : null;
             
            if (!salutationNeedsCalc 
                && !string.IsNullOrWhiteSpace(p?.Salutation))
            {
                // Apparently there exists a salutation, nothing needs changing.
                teilOrDoz.ANSPRACHE = p?.Salutation;
            }
            else
            {
                // Generate the salutation according to gender and p, using GESCHL.ANREDE where defined.
                // <VORNAME>, <NACHNAME> and <NAME> in GESCHL.ANREDE are replaced.
                var nreg = new Regex("<(\\w+)>");

                // A template containing <WORD> placeholders is filled from replTab, and the
                // collapsed, trimmed result is cut to 150 characters.
                if (!string.IsNullOrWhiteSpace(geschlinfo?.ANREDE)
                    && Regex.Match(geschlinfo.ANREDE, nreg.ToString()).Success)
                {
                    var replTab = new System.Collections.Generic.Dictionary<string, string>
                                    {
                                        { "VORNAME", StringHelper.AddTrailingWhitespace(p.Title) + (p.FirstName ?? "") },
                                        { "NACHNAME", p.LastName ?? "" },
                                        { "NAME", StringHelper.AddTrailingWhitespace(p.FirstName) + p.LastName }
                                    };

                    teilOrDoz.ANSPRACHE = UserAccountMapping.Truncate(StringHelper.Eval(replTab, geschlinfo.ANREDE, nreg, false, "")
                        .CollapseWhitespace().Trim(), 150);
                }
                else if (!string.IsNullOrWhiteSpace(geschlinfo?.ANREDE)
                         && teilOrDoz.GESCHLECHT.IsIn(new[] { "M", "W", "F", "D", "O" }))
                {
                    // GESCHL.ANREDE without placeholders, completed by title and name.
                    if (teilOrDoz.IsCompany())
                    {
                        // Companies get the bare template with no name appended.
                        teilOrDoz.ANSPRACHE = UserAccountMapping.Truncate(geschlinfo.ANREDE ?? "", 150);
                    }
                    else if (teilOrDoz.GESCHLECHT.IsIn(new[] { "D", "O" }))
                    {
                        teilOrDoz.ANSPRACHE = UserAccountMapping.Truncate((geschlinfo.ANREDE + " "
                            + StringHelper.AddTrailingWhitespace(p.Title)
                            + StringHelper.AddTrailingWhitespace(p.FirstName) + p.LastName).Trim(), 150);
                    }
                    else if (string.IsNullOrWhiteSpace(p.LastName))
                    {
                        // Without a last name the salutation is built from title and first name
                        // and is not truncated.
                        teilOrDoz.ANSPRACHE = ("Guten Tag " + StringHelper.AddTrailingWhitespace(p.Title) + p.FirstName).Trim();
                    }
                    else
                    {
                        teilOrDoz.ANSPRACHE = UserAccountMapping.Truncate((geschlinfo.ANREDE + " "
                            + StringHelper.AddTrailingWhitespace(p.Title) + p.LastName).Trim(), 150);
                    }
                }
                else
                {
                    // Use gender to determine the oppropriate salutation.
                    switch (teilOrDoz.GESCHLECHT)
                    {
                        // Used when the gender table gives no ANREDE, or for gender codes outside
                        // M, W, F, D and O.
                        case "M":
                            teilOrDoz.ANSPRACHE = UserAccountMapping.Truncate(("Sehr geehrter Herr " + StringHelper.AddTrailingWhitespace(p.Title) + p.LastName)
                                .Trim(), 150);
                            break;
                        case "W":
                            teilOrDoz.ANSPRACHE = UserAccountMapping.Truncate(("Sehr geehrte Frau " + StringHelper.AddTrailingWhitespace(p.Title) + p.LastName)
                                .Trim(), 150);
                            break;
                        case "F":
                            teilOrDoz.ANSPRACHE = "Sehr geehrte Damen und Herren";
                            break;
                        default:
                            teilOrDoz.ANSPRACHE = UserAccountMapping.Truncate(("Guten Tag " + StringHelper.AddTrailingWhitespace(p.Title)
                                + StringHelper.AddTrailingWhitespace(p.FirstName) + p.LastName)
                                .Trim(), 150);
                            break;
                    }
                }

                // The generated salutation is written back to p so both sides stay the same.
                if (p != null)
                {
                    p.Salutation = teilOrDoz.ANSPRACHE;
                }
            }

            // KURZANREDE from the gender table, when present, takes precedence over the built-in
            // short forms.
            if (!string.IsNullOrWhiteSpace(geschlinfo?.KURZANREDE))
            {
                teilOrDoz.ANREDE = geschlinfo?.KURZANREDE;
            }
            else
            {
                // Determine a reasonable abbreviation according to gender.
                switch (teilOrDoz.GESCHLECHT)
                {
                    case "M":
                        teilOrDoz.ANREDE = UserAccountMapping.Truncate("Herrn", 150);
                        break;
                    case "W":
                        teilOrDoz.ANREDE = "Frau";
                        break;
                    case "F":
                        teilOrDoz.ANREDE = "Firma";
                        break;
                    default:
                        teilOrDoz.ANREDE = "";
                        break;
                }
            }
        }

        /// <summary>
        ///     Determines whether the specified teil or doz is a company.
        /// </summary>
        /// <param name="teilOrDoz">
        ///     The teil or doz.
        /// </param>
        /// <returns>
        ///     The <see cref="bool" />.
        /// </returns>
        public static bool IsCompany(this IPerson teilOrDoz)
        {
            // Gender code "F" marks a company, in either case; a null person gives false.
            return "F".EqualsIgnoreCase(teilOrDoz?.GESCHLECHT);
        }
    }
}
