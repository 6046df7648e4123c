/*
 * Creates a person through the account repository and checks what lands in the LISSY address and
 * participant tables. It then runs the staff search to see which queries find that person and
 * which do not. The number counter seeded in NR determines the participant number the person is
 * given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using cyvivan.Connect.LISSY;
using cyvivan.Connect.ServiceInterface;
using cyvivan.Connect.ServiceModel;
using Xunit;

namespace Backend.Tests.Lissy
{
    /// <summary>Job 37 (staff portal): a person is created in LISSY and found again by the staff search.</summary>
    [Collection(TestDatabases.Lissy)]
    public class PersonTests
    {
        [Fact]
        public void CreatedPersonIsAParticipantAddressThatTheStaffSearchFinds()
        {
            using (var lissy = new LissyDatabase())
            {
                // The participant counter starts at 1000; the person created below is expected to
                // get 1001.
                lissy.Exec("insert into NR (NR_ID, NR_NAME, NR_SEQ) values (1, 'TEILNP_NR', 1000)");
                var repository = new UserAccountRepository { ConfigurationManager = lissy.ConfigManager, State = lissy.State };
                var person = new Person
                {
                    FirstName = "Anna", LastName = "Muster", Gender = "W", Street = "Lindenweg", StreetNumber = "7", PostalCode = "70173", City = "Musterstadt",
                    DateOfBirth = new DateTime(1990, 4, 1),
                    ContactInformation = new List<ContactEntry> { new ContactEntry { Type = ContactEntryType.email, Value = "anna@example.org", DbChangeAction = DbChangeAction.insert } },
                };

                // The ADRESSEN_ID of the new address comes back in created.Id.LocalId.
                var created = repository.CreatePerson(lissy.Db, person, null);

                var adrId = created.Id.LocalId;
                // Street and house number are stored together in STRASSE.
                Assert.Equal("Lindenweg 7", lissy.Scalar<string>("select STRASSE from ADRESSEN where ADRESSEN_ID = @adrId", new { adrId }));
                // The email contact entry, marked for insert, ends up in ADRESSEN.EMAIL.
                Assert.Equal("anna@example.org", lissy.Scalar<string>("select EMAIL from ADRESSEN where ADRESSEN_ID = @adrId", new { adrId }));
                Assert.Equal("1001", created.Number);
                // The number appears both on the address (NUMMER) and on the participant row
                // reached through TEILN_ID.
                Assert.Equal("1001", lissy.Scalar<string>("select t.NR from ADRESSEN a inner join TEILNEHMER_DATA t on t.TEILN_ID = a.TEILN_ID where a.ADRESSEN_ID = @adrId and a.NUMMER = '1001'", new { adrId }));

                // Name matching ignores case ("anna", "MUSTER").
                var found = repository.GetPersonCandidates(lissy.Db, new SearchPersons { FirstName = "anna", LastName = "MUSTER", PostalCode = "70173" }, PersonSearchMode.Branch);
                // A fragment from inside the email address is enough for the free-text search.
                var bySearchString = repository.GetPersonCandidates(lissy.Db, new SearchPersons { SearchString = "nna@exam" }, PersonSearchMode.Branch);
                // A different postal code excludes the person even though the names match.
                var otherPostalCode = repository.GetPersonCandidates(lissy.Db, new SearchPersons { FirstName = "Anna", LastName = "Muster", PostalCode = "10115" }, PersonSearchMode.Branch);

                Assert.Equal(new[] { created.Id }, found.Select(x => x.Person.Id));
                Assert.Equal("Anna", found[0].Person.FirstName);
                Assert.Equal(new[] { created.Id }, bySearchString.Select(x => x.Person.Id));
                Assert.Empty(otherPostalCode);
            }
        }
    }
}
