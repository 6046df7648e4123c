/*
 * Supplies template code with small, mostly null-tolerant helpers: masking and shortening text,
 * splitting and replacing strings, boolean and JSON conversion, base64, QR code data URIs, dynamic
 * field lookups and order or attendant queries. Many methods turn null or empty input into an
 * empty or false result instead of throwing. URLs are built through the nested FluentUrlBuilder,
 * which BuildUrl creates with the vendor id from the shared state. Add calls collect segments, and
 * only Build turns them into a URL. The injected state and configuration also feed GlobalId
 * parsing and the user and lecturer tokens, and every use of them tolerates either being null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using cyvivan.Connect.ServiceModel;
using ServiceStack;
using ServiceStack.Logging;
using ZXing;
using ZXing.Common;

namespace cyvivan.Connect.ServiceInterface
{
    public class VelocityHelper
    {
        private static readonly ILog s_log = LogManager.GetLogger(typeof(VelocityHelper));
        /// <summary>
        /// Prefix for MaskHead and suffix for MaskTail.
        /// </summary>
        private const string MASK = "***";
        /// <summary>
        /// If the base URL's path contains this marker, Build splices the segments in at its place;
        /// otherwise the segments are put in front of the path.
        /// </summary>
        private const string URL_INSERTION_MARKER = "%7B0%7D";

        /// <summary>
        /// The lookbehind only matches a URL at the start of the text or after whitespace. A URL
        /// already inside href="..." or after "&gt;" is therefore not matched again, so
        /// ReplaceLinks does not re-wrap its own output.
        /// </summary>
        private static readonly Regex REGEX_URL = new Regex(@"(?<=(^|\s))https?:\/\/(?:www\.)?[-a-zA-Z0-9@:%._\+~#=]{1,256}\.[a-zA-Z0-9()]{1,6}\b(?:[-a-zA-Z0-9()@:%_\+.~#?&\/=]*)", RegexOptions.IgnoreCase);

        /// <summary>
        /// Pairs one variation group with the variations an attendant picked from it;
        /// GetSelectedVariations builds these.
        /// </summary>
        public class SelectedVariationsInfo
        {
            public CourseVariationGroup Group { get; set; }

            public List<CourseVariation> Variations { get; set; }
        }

        public class FluentUrlBuilder
        {
            private readonly string _baseUrl;
            private readonly string _vendorId;
            /// <summary>
            /// Flat list of name and value segments in call order. Names and values are added
            /// independently, so a name can appear without a following value.
            /// </summary>
            private readonly List<string> paths = new List<string>();

            public FluentUrlBuilder(string vendorId, string baseUrl)
            {
                _vendorId = vendorId ?? string.Empty;
                _baseUrl = baseUrl ?? string.Empty;
            }
            /// <summary>
            /// Each part is kept only if it is non-blank after trimming; Add("k", null) adds "k"
            /// alone.
            /// </summary>
            public FluentUrlBuilder Add(string variableName, string value)
            {
                if (!variableName.IsNullOrEmptyAfterTrim())
                {
                    paths.Add(variableName);
                }

                if (!value.IsNullOrEmptyAfterTrim())
                {
                    paths.Add(value);
                }
                return this;
            }
            /// <summary>
            /// The GUID is created here, not in Build, so calling Build or ToString repeatedly
            /// yields the same URL.
            /// </summary>
            public FluentUrlBuilder AddRandom(string variableName)
            {
                if (!variableName.IsNullOrEmptyAfterTrim())
                {
                    paths.Add(variableName);
                    paths.Add(Guid.NewGuid().ToString());
                }
                return this;
            }
            /// <summary>
            /// The id is parsed with the builder's vendor id and the given type code. The pair is
            /// added only when the name is non-blank and the parsed id is not empty.
            /// </summary>
            public FluentUrlBuilder AddGlobalId(string variableName, string typeCode, string id)
            {
                if (!variableName.IsNullOrEmptyAfterTrim())
                {
                    var globalId = GlobalId.Parse(id, _vendorId, typeCode);
                    if (!globalId.IsEmpty())
                    {
                        paths.Add(variableName);
                        paths.Add(globalId.ToString());
                    }
                }
                return this;
            }
            public string Build()
            {
                try
                {
                    var uriBuilder = new UriBuilder(_baseUrl);

                    var sb = new StringBuilder();
                    foreach (var path in paths)
                    {
                        if (!path.StartsWith("/"))
                        {
                            sb.Append("/");
                        }

                        sb.Append(HttpUtility.UrlEncode(path));
                    }
                    var urlInsertion = sb.ToString();

                    if (!string.IsNullOrWhiteSpace(uriBuilder.Path))
                    {
                        if (uriBuilder.Path.Contains(URL_INSERTION_MARKER))
                        {
                            uriBuilder.Path = uriBuilder.Path.Replace(URL_INSERTION_MARKER, urlInsertion);
                        }
                        else
                        {
                            uriBuilder.Path = urlInsertion + uriBuilder.Path;
                        }
                    }
                    return uriBuilder.ToString();
                }
                catch (Exception ex)
                {
                    s_log.Warn("Could not build url", ex);
                    return $"https://www.vendor-portal.example?error=CouldNotBuildUrl";
                }
            }
            /// <summary>
            /// Lets a template print the builder directly; each call runs Build again over the same
            /// segments.
            /// </summary>
            public override string ToString()
            {
                return Build();
            }
        }

        private readonly IConfigurationManager _configManager;
        private readonly cyvivanConnectState _state;

        /// <summary>
        /// Either argument may be null; every member that reads them checks for null.
        /// </summary>
        public VelocityHelper(IConfigurationManager configManager, cyvivanConnectState state)
        {
            _configManager = configManager;
            _state = state;
        }

        /// <summary>
        /// Keeps only the last keep_length characters, for example ("123456789", 4) gives
        /// "***6789". Shorter input is kept whole after the mask. A negative keep_length makes
        /// Substring throw.
        /// </summary>
        public string MaskHead(string input, int keep_length)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            if (input.Length <= keep_length)
            {
                return MASK + input;
            }
            return MASK + input.Substring(input.Length - keep_length);
        }

        /// <summary>
        /// Keeps only the first keep_length characters, for example ("123456789", 4) gives
        /// "1234***". A negative keep_length makes Substring throw.
        /// </summary>
        public string MaskTail(string input, int keep_length)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }
            if (input.Length <= keep_length)
            {
                return input + MASK;
            }
            return input.Substring(0, keep_length) + MASK;
        }

        /// <summary>
        /// Only the first character of mask is used, and a resultLength below 3 becomes 5.
        /// </summary>
        public string MaskName(string input, int resultLength, string mask)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            if (resultLength < 3)
            {
                resultLength = 5;
            }

            if (string.IsNullOrEmpty(mask))
            {
                mask = "*";
            }

            // Long input keeps resultLength-2 characters. For example, ("Alexander", 5): 9 >= 6,
            // so the result is "Ale**".
            if (input.Length >= ((resultLength - 2) * 2))
            {
                return input.Substring(0, resultLength - 2).PadRight(resultLength, mask[0]);
            }

            // Short input is cut to resultLength, then halved and padded. For example, ("Bob", 5)
            // gives "Bob", then "B", then "B****".
            input = input.Substring(0, Math.Min(input.Length, resultLength));

            input = input.Substring(0, input.Length / 2);

            input = input.PadRight(resultLength, mask[0]);

            return input;
        }

        /// <summary>
        /// Inserts the random string at the middle index, rounded down. For "abcd" it goes after
        /// "ab"; for "abc" it goes after "a"; a one-character input gets it appended.
        /// </summary>
        public string ExplodeStringWithRandomLetters(string input, int count, bool lowerCase)
        {
            if (string.IsNullOrEmpty(input))
            {
                return string.Empty;
            }

            var randString = RandomHelper.GetString(count);

            if (lowerCase)
            {
                randString = randString.ToLower();
            }

            if (input.Length == 1)
            {
                return input + randString;
            }

            var middleIndex = input.Length / 2;
            return input.Substring(0, middleIndex) + randString + input.Substring(middleIndex, input.Length - middleIndex);
        }

        public bool Contains(List<string> list, string item)
        {
            if (list == null)
            {
                return false;
            }

            return list.Contains(item);
        }

        /// <summary>
        /// Returns a new list in every case. An out-of-range index, a non-positive count or a null
        /// list gives an empty list, and the end is clamped: 5 items, index 3, count 10 yields
        /// items 3 and 4.
        /// </summary>
        public IEnumerable<object> GetRange(IList list, int index, int count)
        {
            List<object> retList = new List<object>();

            if (list == null || list.Count < index || count <= 0 || index < 0)
            {
                return retList;
            }

            for (int i = index; i < Math.Min(list.Count, (count + index)); i++)
            {
                retList.Add(list[i]);
            }

            return retList;
        }

        /// <summary>
        /// splits the string input by newline characters into an array of strings
        /// </summary>
        public string[] SplitLines(string input)
        {
            return SplitLines(input, null);
        }

        /// <summary>
        /// splits the string input by the given separator string into an array of strings
        /// </summary>
        public string[] SplitLines(string input, string separator)
        {
            if (string.IsNullOrEmpty(input))
            {
                return new string[0];
            }

            // split text line by line
            // first, split by new line
            if (!string.IsNullOrEmpty(separator))
            {
                if ((separator == "\\n") || (separator == "\n"))
                {
                    return input.Split(new string[] { "\n", "\\n" }, StringSplitOptions.None);
                }
                else if ((separator == "\\r\\n") || (separator == "\r\n"))
                {
                    return input.Split(new string[] { "\r\n", "\n", "\\r\\n", "\\n" }, StringSplitOptions.None);
                }
                else if ((separator == "\\t") || (separator == "\t"))
                {
                    return input.Split(new string[] { "\t", "\\t" }, StringSplitOptions.None);
                }

                return input.Split(new string[] { separator }, StringSplitOptions.None);
            }

            return input.Split(new string[] { "\r\n", "\n", "\\n" }, StringSplitOptions.None);
        }

        /// <summary>
        /// Null order or missing account gives an empty string.
        /// </summary>
        public string GetEmail(InternalOrder order)
        {
            if (order?.UserAccount != null)
            {
                return order.UserAccount.GetUserMail(order.Guest);
            }

            return string.Empty;
        }

        /// <summary>
        /// att must not be null. The group name from the attendant is matched case-insensitively
        /// against the course's groups; without a name or a match the result is null.
        /// </summary>
        public AlternateFeeGroup GetAlternateFeeGroup(InternalOrderDetail od, InternalAttendant att)
        {
            if (!string.IsNullOrWhiteSpace(att.AlternateFeeGroup))
            {
                if ((od?.Course?.AlternateFeeGroups).TryGetFirstOrDefault(x => att.AlternateFeeGroup.EqualsIgnoreCase(x.Name), out var group))
                {
                    return group;
                }
            }

            return null;
        }

        public bool HasCourseVariations(InternalOrderDetail od, InternalAttendant att)
        {
            // The negation acts on a nullable bool, so a null detail or course gives null, which
            // is not equal to true, and the result is false.
            return !att.Variations.IsNullOrEmpty() && !od?.Course?.Variations.IsNullOrEmpty() == true;
        }

        /// <summary>
        /// Returns null, not an empty list, when there is nothing to select. Group ids that do not
        /// resolve, or whose group has no details, are skipped. Unknown detail ids are dropped, so
        /// a group can appear with an empty Variations list.
        /// </summary>
        public List<SelectedVariationsInfo> GetSelectedVariations(InternalOrderDetail od, InternalAttendant att)
        {
            if (HasCourseVariations(od, att))
            {
                var list = new List<SelectedVariationsInfo>();

                foreach (var id in att.Variations.Keys)
                {
                    if (CourseUtils.TryGetVariationGroup(od.Course, id, out var group) && !group.Details.IsNullOrEmpty())
                    {
                        var col = new List<CourseVariation>();

                        foreach (var detailId in att.Variations[id].Safe())
                        {
                            if (CourseUtils.TryGetVariation(group, detailId, out var detail))
                            {
                                col.Add(detail);
                            }
                        }

                        list.Add(new SelectedVariationsInfo()
                        {
                            Group = group,
                            Variations = col
                        });
                    }
                }

                return list;
            }

            return null;
        }

        /// <summary>
        /// Returns null for a null person, unlike GetEmail, which returns an empty string.
        /// </summary>
        public string GetFirstEmail(Person person)
        {
            if (person == null)
            {
                return null;
            }

            return person.GetFirstEmail();
        }

        /// <summary>
        /// Returns the string representation of the specified object or an empty string, if the object is null.
        /// </summary>
        public string ToString(object o)
        {
            if (o == null)
            {
                return string.Empty;
            }

            return o.ToString();
        }

        public bool ToBoolean(object o)
        {
            if (o == null)
            {
                return false;
            }

            return StringHelper.ToBoolean(o);
        }

        public string ToBooleanString(object o)
        {
            if (o == null)
            {
                return bool.FalseString;
            }

            if (!StringHelper.ToBoolean(o))
            {
                return bool.FalseString;
            }

            return bool.TrueString;
        }

        /// <summary>
        /// A null object gives "False" too, so null is not negated.
        /// </summary>
        public string ToBooleanStringNegated(object o)
        {
            if (o == null)
            {
                return bool.FalseString;
            }

            if (StringHelper.ToBoolean(o))
            {
                return bool.FalseString;
            }

            return bool.TrueString;
        }

        /// <summary>
        /// Null gives an empty string instead of the JSON text "null".
        /// </summary>
        public string ToJson(object o)
        {
            if (o == null)
            {
                return string.Empty;
            }

            return o.ToJson();
        }

        public bool IsNullOrEmpty(string input)
        {
            return string.IsNullOrEmpty(input);
        }

        public bool IsNullOrWhiteSpace(string input)
        {
            return string.IsNullOrWhiteSpace(input);
        }

        public string DefaultValue(string input, string fallback)
        {
            return StringHelper.WithDefault(input, fallback);
        }

        /// <summary>
        /// Null input gives an empty string. A null or empty oldValue still makes string.Replace
        /// throw.
        /// </summary>
        public string Replace(string input, string oldValue, string newValue)
        {
            return input?.Replace(oldValue, newValue) ?? string.Empty;
        }

        /// <summary>
        /// Whitespace-only input also returns an empty string, not the whitespace.
        /// </summary>
        public string ReplaceRegex(string input, string pattern, string replacement)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return string.Empty;
            }

            return Regex.Replace(input, pattern, replacement);
        }

        public string ReplaceLinks(string input)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return string.Empty;
            }

            return REGEX_URL.Replace(input, (m) =>
            {
                var url = m.Groups[0];
                return $"<a href=\"{url}\">{url}</a>";
            });
        }

        public string RawHtml(string input)
        {
            return input;
        }

        /// <summary>
        /// Null elements count as empty strings, and a null array gives an empty string.
        /// </summary>
        public string Concat(params object[] args)
        {
            if (args == null)
            {
                return "";
            }
            else
            {
                return StringHelper.ConcatStrings(args.Select(x => x == null ? "" : x.ToString()));
            }
        }

        public List<KeyValuePair<string, string>> ParseFieldNames(string input, string fieldNameRegex)
        {
            return StringHelper.ParseFieldNames(input, fieldNameRegex);
        }

        /// <summary>
        /// ZXing renders the value to a bitmap of the given size, which is saved as GIF and
        /// returned as a base64 data URI that an img src can use directly. Both the bitmap and the
        /// stream are disposed before returning.
        /// </summary>
        public string GenerateQrCode(string qrValue, int height = 250, int width = 250, int margin = 0)
        {
            var barcodeWriter = new BarcodeWriter
            {
                Format = BarcodeFormat.QR_CODE,
                Options = new EncodingOptions
                {
                    Height = height,
                    Width = width,
                    Margin = margin
                }
            };

            using (var bitmap = barcodeWriter.Write(qrValue))
            {
                using (var ms = new MemoryStream())
                {
                    bitmap.Save(ms, ImageFormat.Gif);

                    return string.Format("data:image/gif;base64,{0}", Convert.ToBase64String(ms.ToArray()));
                }
            }
        }

        public string ToBase64(string value)
        {
            if (value.IsNullOrEmpty())
            {
                return string.Empty;
            }

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Inverse of ToBase64. Input that is not valid base64 yields an empty string instead of an
        /// exception.
        /// </summary>
        public string StringFromBase64(string value)
        {
            if (value.IsNullOrEmpty())
            {
                return string.Empty;
            }

            try
            {
                return Encoding.UTF8.GetString(Convert.FromBase64String(value));
            }
            catch
            {
                return string.Empty;
            }
        }

        public string NewContentId()
        {
            // 32 hex digits with no hyphens.
            return Guid.NewGuid().ToString("N");
        }

        public bool IsEmptyList(IEnumerable items)
        {
            // Only the first element is requested, so a lazy sequence is not walked to the end.
            // Null counts as empty.
            return items == null || items.GetEnumerator()?.MoveNext() != true;
        }

        /// <summary>
        /// Out-of-range index or null collection gives null instead of throwing.
        /// </summary>
        public object GetItem(IList collection, int index)
        {
            if (collection != null && index >= 0 && index < collection.Count)
            {
                return collection[index];
            }

            return null;
        }

        public string GetVendorNameOfOrder(InternalOrder order)
        {
            // Uses only the first detail. No details gives an empty string, but a first detail
            // without a Course throws.
            return order.OrderDetails.FirstOrDefault()?.Course.VendorName ?? string.Empty;
        }

        public IEnumerable DynamicForeach(object list)
        {
            // Anything that is not enumerable becomes null.
            return list as IEnumerable;
        }

        public FluentUrlBuilder BuildUrl(string baseUrl)
        {
            try
            {
                // The base URL is only stored here and is not parsed until Build. The vendor id is
                // empty when there is no state.
                return new FluentUrlBuilder(_state?.VendorId ?? string.Empty, baseUrl);
            }
            catch (Exception ex)
            {
                s_log.Warn("Could not create url builder. Check VAR_URL...", ex);

                return new FluentUrlBuilder(_state?.VendorId ?? string.Empty, "https://www.vendor-portal.example");
            }
        }

        /// <summary>
        /// With base path "/news" and keyword "spring", the path becomes
        /// "/r/&lt;guid&gt;/k/spring/news". A blank keyword leaves only the r segment pair.
        /// </summary>
        public string Trackify(string url, string keyword)
        {
            var builder = BuildUrl(url);
            builder.AddRandom("r");
            builder.Add("k", keyword);

            return builder.Build();
        }

        /// <summary>
        /// Same as the two-argument form, with a c segment pair between r and k. Blank campaign or
        /// keyword parts are left out.
        /// </summary>
        public string Trackify(string url, string campaign, string keyword)
        {
            var builder = BuildUrl(url);
            builder.AddRandom("r");
            builder.Add("c", campaign);
            builder.Add("k", keyword);

            return builder.Build();
        }

        public string AddQueryParams(string url, params string[] queryParamPairs)
        {
            try
            {
                var uriBuilder = new UriBuilder(url);

                if (queryParamPairs.Length % 2 == 0)
                {
                    var query = HttpUtility.ParseQueryString(uriBuilder.Query);

                    for (int i = 0; i < queryParamPairs.Length; i = i + 2)
                    {
                        query[queryParamPairs[i]] = queryParamPairs[i + 1];
                    }

                    uriBuilder.Query = query.ToString();
                }

                return uriBuilder.ToString();
            }
            catch (Exception ex)
            {
                s_log.Warn("Could not parse url", ex);

                return $"https://www.vendor-portal.example/?error=CouldNotParseUrl";
            }
        }

        public string Globalize(string input, string typeCode)
        {
            return GlobalId.Parse(input, _state != null ? _state.VendorId : string.Empty, typeCode).ToString();
        }

        public string CreateReadonlyUserToken(string personId)
        {
            return CreateReadonlyUserTokenInt(personId, DateTime.Now.AddMonths(1));
        }

        public string CreateReadonlyUserTokenExpDays(string personId, int days)
        {
            return CreateReadonlyUserTokenInt(personId, DateTime.Now.AddDays(days));
        }

        public string CreateReadonlyUserTokenExpMonths(string personId, int months)
        {
            return CreateReadonlyUserTokenInt(personId, DateTime.Now.AddMonths(months));
        }

        /// <summary>
        /// The person id is parsed as a person GlobalId under the state's vendor id. The session
        /// carries the export upload user name as client id, and the token gets the read-only user
        /// role. Expiry is based on local time.
        /// </summary>
        private string CreateReadonlyUserTokenInt(string personId, DateTime expirationDate)
        {
            var uid = GlobalId.Parse(personId, _state != null ? _state.VendorId : string.Empty, GlobalId.PersonType);

            var sessionData = new SessionData()
            {
                ClientId = _configManager?.Settings?.ExportOptions?.UploadUserName,
                VendorId = _state?.VendorId
            };

            return JwtHelper.CreateUserSession(uid, _state != null ? _state.VendorId : string.Empty, expirationDate, sessionData, UserAccountRole.UserReadonly);
        }

        public string CreateLecturerToken(string personId, string username)
        {
            return CreateLecturerTokenInt(personId, username, DateTime.Now.AddMonths(1));
        }

        public string CreateLecturerTokenExpDays(string personId, string username, int days)
        {
            return CreateLecturerTokenInt(personId, username, DateTime.Now.AddDays(days));
        }

        public string CreateLecturerTokenExpMonths(string personId, string username, int months)
        {
            return CreateLecturerTokenInt(personId, username, DateTime.Now.AddMonths(months));
        }

        /// <summary>
        /// The vendor id passed on comes from sessionData, so it is null rather than empty when
        /// there is no state. The export upload user name is passed as client id next to the given
        /// username.
        /// </summary>
        private string CreateLecturerTokenInt(string personId, string username, DateTime expirationDate)
        {
            var uid = GlobalId.Parse(personId, _state != null ? _state.VendorId : string.Empty, GlobalId.PersonType);

            var sessionData = new SessionData()
            {
                ClientId = _configManager?.Settings?.ExportOptions?.UploadUserName,
                VendorId = _state?.VendorId
            };

            return JwtHelper.CreateLecturerSession(uid, sessionData.VendorId, expirationDate, username, _configManager?.Settings?.ExportOptions?.UploadUserName);
        }

        /// <summary>
        /// Formatted with the current thread's culture, as is Now.
        /// </summary>
        public string Date()
        {
            return DateTime.Now.ToLongDateString();
        }

        public string Now()
        {
            var now = DateTime.Now;
            return now.ToLongDateString() + " " + now.ToLongTimeString();
        }

        /// <summary>
        /// Text shorter than targetLength is returned as is. Otherwise it is cut at the first
        /// space, punctuation mark or line break found from targetLength-10 onward. For example,
        /// with targetLength 50 and a space at index 43, the first 43 characters plus " ..." are
        /// returned. With no break there, the input is unchanged.
        /// </summary>
        public string ShortenText(string input, int targetLength)
        {
            if (string.IsNullOrWhiteSpace(input))
            {
                return input;
            }

            if (input.Length < targetLength)
            {
                return input;
            }

            var pos = input.IndexOfAny(new char[] { ' ', '.', ',', '?', ':', '!', '\r', '\n' }, Math.Max(0, targetLength - 10));

            if (pos < 0)
            {
                return input;
            }

            var result = input.Substring(0, pos);
            return result + " ...";
        }

        public string StripHtml(string input)
        {
            return StringHelper.StripHTML(input);
        }

        /// <summary>
        /// True when any detail's course lists the tag. A null order, no details or a blank tag
        /// gives false.
        /// </summary>
        public bool HasTag(InternalOrder order, string tag)
        {
            if (order == null || order.OrderDetails.IsNullOrEmpty() || tag.IsNullOrEmptyAfterTrim())
            {
                return false;
            }

            return order.OrderDetails.Any(od => od.Course != null &&
                !od.Course.Tags.IsNullOrEmpty() &&
                od.Course.Tags.Contains(tag));
        }

        /// <summary>
        /// Anything other than an IMailContext, or a missing session or scope, gives false. Scopes
        /// compare case-insensitively.
        /// </summary>
        public bool HasClientScope(object mailCtx, string scope)
        {
            if (mailCtx is IMailContext c)
            {
                return c.Session?.Scope?.Contains(scope, StringComparer.OrdinalIgnoreCase) == true;
            }

            return false;
        }

        /// <summary>
        /// Client ids compare case-insensitively, and anything other than an IMailContext gives
        /// false.
        /// </summary>
        public bool HasClientId(object mailCtx, string clientId)
        {
            if (mailCtx is IMailContext c)
            {
                return c.Session?.ClientId?.Equals(clientId, StringComparison.OrdinalIgnoreCase) == true;
            }

            return false;
        }

        public bool IsCompany(Person p)
        {
            return p.IsCompany();
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// The default path is returned without checking that it exists.
        /// </summary>
        public string FileExistsOrDefault(string path, string defaultPath)
        {
            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
            {
                return path;
            }

            return defaultPath;
        }

        /// <summary>
        /// Throws FormatException when the placeholders and arguments do not match.
        /// </summary>
        public string StringFormat(string input, params object[] args)
        {
            return string.Format(input, args);
        }

        /// <summary>
        /// Keys are yielded lazily in sorted order.
        /// </summary>
        public IEnumerable<string> GetDynamicFields(IDictionary<string, object> dic)
        {
            foreach (var e in dic.Safe().OrderBy(e => e.Key))
            {
                yield return e.Key;
            }
        }

        public bool HasDynamicField(IDictionary<string, object> dic, string fieldName)
        {
            if (dic == null)
            {
                return false;
            }

            return dic.ContainsKey(fieldName);
        }

        /// <summary>
        /// A null dictionary, a blank name and a missing key all give null, as does a stored null
        /// value.
        /// </summary>
        public object GetDynamicValue(IDictionary<string, object> dic, string fieldName)
        {
            if (dic != null && !string.IsNullOrWhiteSpace(fieldName) &&
                dic.TryGetValue(fieldName, out var value))
            {
                return value;
            }

            return null;
        }
    }
}
