/*
 * Status contract holding a StatusManager, a validation status with its errors, and protocol
 * entries, plus MainModule, which points to another holder of this same interface.
 */
using System.Collections.Generic;
using ServiceStack;
namespace cyvivan.Connect.ServiceModel
{
    public interface IHasStatus : IHasErrors
    {
        StatusManager StatusManager { get; }
        IHasStatus MainModule { get; }
        ValidationStatus ValidationStatus { get; set; }
        List<OrderProtocol> Protocols { get; set; }
        List<ResponseError> ValidationErrors { get; set; }
    }
}
