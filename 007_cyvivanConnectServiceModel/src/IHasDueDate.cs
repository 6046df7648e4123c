/*
 * Adds an optional due date and an optional last-attempt flag, both nullable.
 */
using System;
namespace cyvivan.Connect.ServiceModel;

public interface IHasDueDate
{
    DateTime? DueDate { get; set; }
    bool? IsLastAttempt { get; set; }
}
