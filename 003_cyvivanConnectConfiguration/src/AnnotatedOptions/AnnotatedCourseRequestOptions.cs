/*
 * Subclasses CourseRequestOptions and overrides each of its course-request settings only to attach
 * German Description text, with no logic of its own. Description resolves to
 * ServiceStack.DataAnnotations through the using directive, not to System.ComponentModel as in the
 * sibling option classes. Each override is an auto-property, so it keeps its own backing field and
 * never calls the base accessors; any value or default held in the base storage is not seen
 * through this type.
 */
using ServiceStack.DataAnnotations;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.Configuration.AnnotatedOptions
{
    [Description("Verhalten bei Kursanforderungen konfigurieren")]
    public class AnnotatedCourseRequestOptions : CourseRequestOptions
    {
        [Description("Periode für Kurs aus Kursanforderung")]
        public override string TargetPeriod { get; set; }

        [Description("Eintrag aus Nummerverwaltung, der zur Generierung der provisorischen Kursnummer verwendet werden soll.")]
        public override string NumberSequenceName { get; set; }


        [Description("Kennzeichen für Kursanforderungen (LISSY: Kennung in Kursmaske)")]
        public override string Marker { get; set; }

        [Description("Kuerzel von Workflow-Step in PrivoriaSQL, ab dem Kurs an Planung teilnehmen darf.")]
        public override string PlanningEnabledStateCode { get; set; }

        [Description("Kuerzel von Workflow-Step in PrivoriaSQL, wenn Dozent Kurs-Angebot annimmt/ablehnt.")]
        public override string PlanningRequestStateCode { get; set; }

        [Description("Kuerzel von Workflow-Step in PrivoriaSQL, ab dem Planung abgeschlossen ist.")]
        public override string PlanningCompletedStateCode { get; set; }

        [Description("Kurs-Status, wenn Kurs-Angebot vom Dozenten angenommen wird. Wert muss gültiger Kurs-Status sein, z.B. geplant, kopiert, usw.")]
        public override string PlanningConfirmationCourseStatus { get; set; }


    }
}
