/*
 * Request for a template preview by name, culture and context id, carrying a booking and a
 * validation status as inputs.
 */
namespace cyvivan.Connect.ServiceModel;

public interface ITemplatePreviewRequest
{
    string Culture { get; set; }
    string ContextId { get; set; }
    string Name { get; set; }

    BookingStatus BookingStatus { get; set; }
    ValidationStatus ValidationStatus { get; set; }
}
