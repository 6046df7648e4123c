/*
 * Describes a client by its id and a mutable list of scope strings.
 */
using System.Collections.Generic;

namespace cyvivan.Connect.ServiceModel;

public interface IClientInfos
{
    string ClientId { get; set; }
    List<string> Scope { get; set; }
}
