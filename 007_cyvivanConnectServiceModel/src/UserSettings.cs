/*
 * Delete, save and read requests for a user account's settings, which are grouped by name, with
 * each group holding a string-to-object map. All three share the route
 * /useraccounts/{UserAccountId}/settings and map OwnerId explicitly to UserAccountId.
 * SetUserSettings writes one group's map, DeleteUserSettings names one group, and GetUserSettings
 * asks for a list of groups.
 */
#region

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ServiceStack;

#endregion

namespace cyvivan.Connect.ServiceModel
{
    [Api("Request to delete settings for UserAccount record")]
    [Route("/useraccounts/{UserAccountId}/settings")]
    [DataContract]
    [MqRequest(Typecast.User)]
    public class DeleteUserSettings : AuthenticatedRequest<DeleteUserSettingsResponse>, IHasOwnerId
    {
        [DataMember]
        public GlobalId UserAccountId { get; set; }

        /// <summary>
        /// One group name per call; this request has no field for deleting individual keys inside a
        /// group.
        /// </summary>
        [DataMember]
        public String Group { get; set; }

        [IgnoreDataMember]
        GlobalId IHasOwnerId.OwnerId
        {
            get { return UserAccountId; }
        }
    }

    [DataContract]
    public class DeleteUserSettingsResponse : ResponseBase
    {
    }

    [Api("Request to save settings for UserAccount record")]
    [Route("/useraccounts/{UserAccountId}/settings")]
    [DataContract]
    [MqRequest(Typecast.User)]
    public class SetUserSettings : AuthenticatedRequest<SetUserSettingsResponse>, IHasOwnerId
    {
        [DataMember]
        public GlobalId UserAccountId { get; set; }

        [DataMember]
        public String Group { get; set; }

        /// <summary>
        /// Keys are setting names within Group, and values are arbitrary objects, so their types
        /// after a round trip depend on the serializer.
        /// </summary>
        [DataMember]
        public Dictionary<String, Object> Settings { get; set; }

        [IgnoreDataMember]
        GlobalId IHasOwnerId.OwnerId
        {
            get { return UserAccountId; }
        }
    }

    [DataContract]
    public class SetUserSettingsResponse : ResponseBase
    {
    }

    [Api("Request settings for UserAccount record")]
    [Route("/useraccounts/{UserAccountId}/settings")]
    [DataContract]
    [MqRequest(Typecast.User)]
    public class GetUserSettings : AuthenticatedRequest<GetUserSettingsResponse>, IHasOwnerId
    {
        [DataMember]
        public GlobalId UserAccountId { get; set; }

        [DataMember]
        public List<String> Groups { get; set; }

        [IgnoreDataMember]
        GlobalId IHasOwnerId.OwnerId
        {
            get { return UserAccountId; }
        }
    }

    [DataContract]
    public class GetUserSettingsResponse : ResponseBase
    {
        [DataMember]
        public GlobalId UserAccountId { get; set; }

        /// <summary>
        /// The outer key is the group name and the inner map holds that group's settings, so a
        /// setting K in group G is read as UserSettings[G][K].
        /// </summary>
        [DataMember]
        public Dictionary<String, Dictionary<String, Object>> UserSettings { get; set; }
    }
}
