/*
 * Declares the request/response contracts for named C# scripts held as Script objects: get one,
 * list all, save, delete, or reset one to default. Every response derives from ResponseBase.
 * ResetScript, DeleteScript and GetScript address one script by binding Name from the {Name} route
 * segment and are tagged MqRequest("etc", ...). AllScripts and SetScript use "maintenance" and
 * have no path variables.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
    [DataContract]
    [Api("Reset script to default")]
    [Route("/config/template/scripts/{Name}/reset")]
    [MqRequest("etc", false, 15000, 5)]
    public class ResetScript : RequestBase<ResetScriptResponse>
    {
        [DataMember]
        [ApiMember(Name = "Name", Description = "name of script", DataType = "string", IsRequired = true)]
        public string Name { get; set; }
    }

    [DataContract]
    public class ResetScriptResponse : ResponseBase
    {

    }

    [DataContract]
    [Api("Delete script")]
    [Route("/config/template/scripts/{Name}/delete")]
    [MqRequest("etc", false, 15000, 5)]
    public class DeleteScript : RequestBase<DeleteScriptResponse>
    {
        [DataMember]
        [ApiMember(Name = "Name", Description = "name of script", DataType = "string", IsRequired = true)]
        public string Name { get; set; }
    }

    [DataContract]
    public class DeleteScriptResponse : ResponseBase
    {

    }

    [DataContract]
    [Api("Get single script")]
    [Route("/config/template/scripts/{Name}")]
    [MqRequest("etc", false, 15000, 5)]
    public class GetScript : RequestBase<GetScriptResponse>
    {
        [DataMember]
        [ApiMember(Name = "Name", Description = "name of script", DataType = "string", IsRequired = true)]
        public string Name { get; set; }
    }

    [DataContract]
    public class GetScriptResponse : ResponseBase
    {
        [DataMember]
        [ApiMember(Name = "Script", Description = "Script", DataType = "Script", IsRequired = true)]
        public Script Script { get; set; }
    }

    [DataContract]
    [Api("Get all custom c# scripts")]
    [Route("/config/template/scripts/all")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class AllScripts : RequestBase<AllScriptsResponse>
    {

    }

    [DataContract]
    public class AllScriptsResponse : ResponseBase
    {
        /// <summary>
        /// Full Script objects, the same type GetScript returns singly.
        /// </summary>
        [DataMember]
        public List<Script> Scripts { get; set; }
    }

    [DataContract]
    [Api("Save custom c# script")]
    [Route("/config/template/scripts/set")]
    [MqRequest("maintenance", false, 15000, 5)]
    public class SetScript : RequestBase<SetScriptResponse>
    {
        [DataMember]
        public Script Script { get; set; }

        /// <summary>
        /// The same pairing of a whole object plus a DbChangeAction that SetMailVariable uses.
        /// </summary>
        [DataMember]
        public DbChangeAction DbChangeAction { get; set; }
    }


    [DataContract]
    public class SetScriptResponse : ResponseBase
    {

    }

}
