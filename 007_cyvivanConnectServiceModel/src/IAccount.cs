/*
 * Generic account contract whose person list is typed by T, which must derive from Person,
 * alongside bank accounts, billing recipients, linked persons, user name and password change
 * containers, role and agreements.
 */
using System;
using System.Collections.Generic;

namespace cyvivan.Connect.ServiceModel
{
    public interface IAccount<T> where T : Person
    {
        GlobalId Id { get; set; }
        string UserName { get; set; }
        List<T> PersonList { get; set; }
        List<BankAccount> BankAccounts { get; set; }
        List<BillingRecipient> BillingRecipients { get; set; }
        List<LinkedPerson> LinkedPersons { get; set; }
        ChangeUserNameContainer ChangeUserNameContainer { get; set; }
        PasswordContainer PasswordContainer { get; set; }
        UserAccountRole Type { get; set; }
        AgreementsContainer Agreements { get; set; }
    }
    
}
