/*
 * Notification content: a template name, an untyped data context with its Type and long id, an
 * internal flag and a send condition, plus culture, due date and an int id.
 */
using ServiceStack.Model;
using System;

namespace cyvivan.Connect.ServiceModel;

public interface INotificationContent : IHasCulture, IHasDueDate, IHasId<int>
{
    string TemplateName { get; }
    long DataContextId { get; set; }
    Type DataContextType { get; set; }
    object DataContext { get; set; }

    bool Internal { get; }
    SendCondition Condition { get; }
}
