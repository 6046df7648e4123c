/*
 * Exposes all errors of an object as a read-only sequence of ServiceStack ResponseError.
 */
using System.Collections.Generic;
using ServiceStack;
namespace cyvivan.Connect.ServiceModel;

public interface IHasErrors
{
    IEnumerable<ResponseError> AllErrors { get; }
}
