/*
 * Adds a nullable creation timestamp and author to the modification-stamp contract.
 */
using System;

namespace cyvivan.Connect.Privoria.Entities
{
    public interface IHasCreatedDate : IHasModifiedDate
    {
        DateTime? ERSTELLTAM { get; set; }
        string ERSTELLTVON { get; set; }
    }
}
