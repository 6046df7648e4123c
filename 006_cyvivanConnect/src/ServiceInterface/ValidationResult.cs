/*
 * An immutable pass or fail outcome with an optional reason; ValidResult is one shared success
 * instance with an empty reason.
 */
namespace cyvivan.Connect.ServiceInterface {
    public class ValidationResult {
        public ValidationResult(bool valid, string reason = null) {
            Valid = valid;
            Reason = reason;
        }

        public static readonly ValidationResult ValidResult = new ValidationResult(true, string.Empty);
        
        public bool Valid { get; }
        public string Reason { get; }
    }
}
