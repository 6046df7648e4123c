// Stand-in for the data API of the cyvivan web platform (its client library is not in this repository): the users
// query that the Privoria course confirmations call (ConfirmationRepository.GetCategoryConfirmations), as a JSON
// request to the platform's host.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ServiceStack.Text;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Platform.ServiceModel
{
    public interface ICyvivanDataApi
    {
        /// <summary>The platform's persons of the given user ids, with the contact data the option asks for.</summary>
        Task<UsersResponse> Users(Users request, UserMappingOption option);
    }

    /// <summary>Request of the users query: the users' ids (LocalId: the platform user key).</summary>
    public class Users
    {
        public GlobalId[] Ids { get; set; }
        public UserMappingOption Mapping { get; set; }
    }

    public class UsersResponse
    {
        public List<Person> Results { get; set; }
    }

    /// <summary>What the platform maps into the persons it returns: the purpose and the contact medium.</summary>
    public class UserMappingOption
    {
        public string Purpose { get; set; }
        public ContactEntryType ContactMedium { get; set; }

        public static UserMappingOption ForCourseConfirmation(ContactEntryType medium) =>
            new UserMappingOption { Purpose = "CourseConfirmation", ContactMedium = medium };
    }

    /// <summary>
    /// Client of the platform's data API: posts the request as JSON to {baseUrl}/json/reply/{request type} and reads
    /// the JSON response.
    /// </summary>
    public class CyvivanDataApiClient : ICyvivanDataApi
    {
        private static readonly HttpClient s_client = new HttpClient();
        private readonly string _baseUrl;

        public CyvivanDataApiClient(string baseUrl)
        {
            _baseUrl = baseUrl.TrimEnd('/');
        }

        public async Task<UsersResponse> Users(Users request, UserMappingOption option)
        {
            request.Mapping = option;
            var content = new StringContent(JsonSerializer.SerializeToString(request), Encoding.UTF8, "application/json");
            using (var response = await s_client.PostAsync($"{_baseUrl}/json/reply/{nameof(Users)}", content))
            {
                var body = await response.Content.ReadAsStringAsync();
                if (!response.IsSuccessStatusCode)
                    throw new InvalidOperationException($"Users query of the platform failed ({(int)response.StatusCode}): {body}");
                return JsonSerializer.DeserializeFromString<UsersResponse>(body);
            }
        }
    }
}
