/*
 * Maps an order line between the public OrderDetail contract and a row in ITEM_ORDERDETAILS, and
 * answers questions about its attendants, fees, course and protocols. Create copies an incoming
 * OrderDetail, builds InternalAttendant objects and recursively builds nested sub-module details
 * that point back to their main module; ToOrderDetail walks the same tree in the other direction.
 * RegisterStatusManager and SetUserAccount push one shared StatusManager or user down from a
 * detail to every sub order detail below it, so they belong after the tree is built. Members
 * marked Ignore and IgnoreDataMember are computed or runtime-only and are neither saved nor
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ServiceStack;
using ServiceStack.DataAnnotations;
using ServiceStack.Model;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    /// <summary>
    /// Stored through ServiceStack OrmLite attributes under the TABLE_NAME alias and serialized as
    /// a data contract, so only members marked DataMember travel in that contract; Id and OrderId
    /// do not.
    /// </summary>
    [Alias(TABLE_NAME)]
    [DataContract]
    public class InternalOrderDetail : OrderDetailBase<InternalOrderDetail, InternalAttendant>, IHasId<long>, 
        IHasOrderStatus, IHasStatus, IHasErrors
    {
        public const string TABLE_NAME = "ITEM_ORDERDETAILS";

        /// <summary>
        /// Assigned by the database on insert, so it stays zero on a detail that has not been saved
        /// yet.
        /// </summary>
        [AutoIncrement]
        public long Id { get; set; }

        /// <summary>
        /// Foreign key to the owning InternalOrder row.
        /// </summary>
        [References(typeof(InternalOrder))]
        public long OrderId { get; set; }

        [Alias("submodule_id")]
        [DataMember]
        public long SubModuleId { get; set; }

        /// <summary>
        /// Runtime only: the private setter leaves RegisterStatusManager as the only way to set it,
        /// and a freshly loaded row has none until it is registered again.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public StatusManager StatusManager { get; private set; }

        /// <summary>
        /// Both status enums are kept in 30-character text columns rather than as numbers.
        /// </summary>
        [DataMember]
        [CustomField("VARCHAR(30)")]
        public ValidationStatus ValidationStatus { get; set; }

        [DataMember]
        [CustomField("VARCHAR(30)")]
        public BookingStatus BookingStatus { get; set; }

        /// <summary>
        /// Each of these lists is stored in one VARCHAR(MAX) column on this row instead of in a
        /// child table.
        /// </summary>
        [DataMember]
        [CustomField("VARCHAR(MAX)")]
        public List<OrderProtocol> Protocols { get; set; }

        [DataMember]
        [CustomField("VARCHAR(MAX)")]
        public List<ResponseError> ValidationErrors { get; set; }

        [DataMember]
        [CustomField("VARCHAR(MAX)")]
        public List<ResponseError> BookingErrors { get; set; }

        /// <summary>
        /// We can't defer back on the MainModule because we need the MainModule
        /// fetched and persisted from the DB
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public InternalOrderDetail MainModule { get; set; }

        /// <summary>
        /// Returns the same object as the typed MainModule property, seen through the IHasStatus
        /// interface.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        IHasStatus IHasStatus.MainModule => MainModule;

        /// <summary>
        /// Sets the manager on this detail first and then recurses, so every level of sub order
        /// details below it shares the same instance.
        /// </summary>
        public void RegisterStatusManager(StatusManager manager)
        {
            StatusManager = manager;
            foreach (var subOd in this.GetSubOrderDetails())
            {
                subOd.RegisterStatusManager(manager);
            }
        }

        /// <summary>
        /// Attendants may be null, hence the guard; sub order details are updated after this
        /// detail's own attendants, using the same recursion as RegisterStatusManager.
        /// </summary>
        public void SetUserAccount(UserAccount user)
        {
            if (Attendants.NotNullOrEmpty()) {
                foreach (var attendant in Attendants) {
                    attendant.SetUserAccount(user);
                }
            }
            
            foreach (var subOd in this.GetSubOrderDetails()) {
                subOd.SetUserAccount(user);
            }
        }

        /// <summary>
        /// Builds a new, unsaved internal detail from an incoming OrderDetail; Id, OrderId and the
        /// statuses keep their defaults. A non-null mainModule makes the result a sub-module of it.
        /// </summary>
        public static InternalOrderDetail Create(UserAccount user, OrderDetail orderDetail, 
            InternalOrderDetail mainModule = null)
        {
            var result = new InternalOrderDetail
            {
                CourseId = orderDetail.CourseId,
                RegistrationMode = orderDetail.RegistrationMode,
                ReservationMode = orderDetail.ReservationMode,
                HoldReservationTill = orderDetail.HoldReservationTill,
                Fees = orderDetail.Fees,
                Note = orderDetail.Note,
                Course = orderDetail.Course,
                CouponNote = orderDetail.CouponNote,
                CouponValue = orderDetail.CouponValue,
                Type = orderDetail.Type,
                ValidationOptions = orderDetail.ValidationOptions,
                Readonly = orderDetail.Readonly,
                CancellationTerms = orderDetail.CancellationTerms,
                CouponRecipient = orderDetail.CouponRecipient,
                CouponMotif = orderDetail.CouponMotif,
                CouponDynamicData = orderDetail.CouponDynamicData,
            };
            
            // A sub-module always takes the main-module branch; only a detail without a main
            // module falls through to the else branch and keeps its own attendants and nested
            // sub-modules.
            if (mainModule != null)
            {
                // MainModule is set before this result is placed into the main module's
                // SubModules2, so IsSubmodule on it stays false until the caller's SubModules2
                // assignment completes.
                result.MainModule = mainModule;
                if (orderDetail.Attendants.NotNullOrEmpty())
                {
                    result.Attendants = orderDetail.Attendants
                        .Where(x => x != null) // to get rid of some sitting arround nulls
                        .Select(att => InternalAttendant.Create(user, att))
                        .ToList();
                }
                else if (!mainModule.Attendants.IsNullOrEmpty())
                {
                    // A sub-module sent without attendants gets new InternalAttendant copies of
                    // the main module's attendants. These already exist because the main module
                    // builds its attendants before its sub-modules; e.g. a main module with two
                    // attendants and a sub-module with none yields a sub-module with two
                    // attendants.
                    result.Attendants = mainModule.Attendants
                        .Where(x => x != null) // to get rid of some sitting arround nulls
                        .Select(att => InternalAttendant.Create(user, att))
                        .ToList();
                }
            }
            else
            {
                if (orderDetail.Attendants.NotNullOrEmpty())
                {
                    result.Attendants = orderDetail.Attendants
                        .Where(x => x != null) // to get rid of some sitting arround nulls
                        .Select(a => InternalAttendant.Create(user, a))
                        .ToList();
                }

                // Nested sub-modules are only built for a detail that is not itself placed under a
                // main module, so the tree stays two levels deep.
                if (!orderDetail.SubModules2.IsNullOrEmpty())
                {
                    // Each sub-module group keeps its id, name and pick limits, and each of its
                    // details is created recursively with result as the main module; Safe() lets a
                    // group whose OrderDetails is null produce an empty list.
                    result.SubModules2 = orderDetail.SubModules2
                        .Select(subModule => new OdSubModule<InternalOrderDetail, InternalAttendant>
                        {
                            SubModuleId = subModule.SubModuleId,
                            SubModuleName = subModule.SubModuleName,
                            SubModulePickMax = subModule.SubModulePickMax,
                            SubModulePickMin = subModule.SubModulePickMin,
                            OrderDetails = subModule.OrderDetails.Safe()
                                .Select(sub => Create(user, sub, result))
                                .ToList()
                        }).ToList();
                }
            }
            
            return result;
        }

        /// <summary>
        /// Converts back to the public contract; unlike Create, Course is copied only when
        /// includeCourseDetails is set.
        /// </summary>
        public OrderDetail ToOrderDetail(bool includeCourseDetails = false,
            bool includeAttendants = true)
        {
            var result = new OrderDetail
            {
                CourseId = CourseId,
                RegistrationMode = RegistrationMode,
                ReservationMode = ReservationMode,
                HoldReservationTill = HoldReservationTill,
                Fees = Fees,
                Note = Note,
                CouponNote = CouponNote,
                CouponValue = CouponValue,
                Type = Type,
                ValidationOptions = ValidationOptions,
                Readonly = Readonly,
                CancellationTerms = CancellationTerms,
                CouponRecipient = CouponRecipient,
                CouponMotif = CouponMotif,
                CouponDynamicData = CouponDynamicData,
                HasInvoiceData = HasInvoiceData,
            };

            if (includeCourseDetails)
            {
                result.Course = Course;
            }

            if (includeAttendants)
            {
                // The list is passed through RemoveVirtualAttendees before conversion, and a null
                // or empty list becomes null rather than an empty list.
                result.Attendants = Attendants.NotNullOrEmpty()
                    ? Attendants.RemoveVirtualAttendees().Select(x => x.ToAttendant()).ToList()
                    : null;
            }

            if (!SubModules2.IsNullOrEmpty())
            {
                // Sub-details pass on includeCourseDetails but are converted with the default
                // includeAttendants of true, whatever was passed to this call.
                result.SubModules2 = SubModules2.Select(subModule =>
                    new OdSubModule<OrderDetail, Attendant>
                    {
                        SubModuleId = subModule.SubModuleId,
                        SubModuleName = subModule.SubModuleName,
                        SubModulePickMax = subModule.SubModulePickMax,
                        SubModulePickMin = subModule.SubModulePickMin,
                        OrderDetails = subModule.OrderDetails.Safe()
                            .Select(subOd => subOd.ToOrderDetail(includeCourseDetails))
                            .ToList()
                    }
                ).ToList();
            }

            return result;
        }

        public override string ToString()
        {
            // Uses the loaded Course for the third part and falls back to CourseId when Course is
            // null; e.g. with Course null and CourseId 42 the text ends in -42.
            return Course != null
                ? "Od.: {0}-{1}-{2}".Fmt(Type, RegistrationMode, Course)
                : "Od.: {0}-{1}-{2}".Fmt(Type, RegistrationMode, CourseId);
        }

        /// <summary>
        /// Validation errors come first, followed by booking errors.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public IEnumerable<ResponseError> AllErrors => ValidationErrors.SafeConcat(BookingErrors);

        [Ignore]
        [IgnoreDataMember]
        public IEnumerable<OrderProtocol> AllProtocols => this.GetProtocols();

        [Ignore]
        [IgnoreDataMember]
        public IEnumerable<OrderProtocol> UserProtocols => this.GetProtocols(ProtocolRecipient.User);

        [Ignore]
        [IgnoreDataMember]
        public Lecturer Lecturer
        {
            get
            {
                // Returns the course's first lecturer, or null when the course is not loaded or
                // lists none; Venue below works the same way with the course's venues.
                if (Course != null && Course.Lecturers.NotNullOrEmpty())
                {
                    return Course.Lecturers.FirstOrDefault();
                }
                return null;
            } 
        }
        
        [Ignore]
        [IgnoreDataMember]
        public Venue Venue
        {
            get
            {
                if (Course != null && Course.Venues.NotNullOrEmpty())
                {
                    return Course.Venues.FirstOrDefault();
                }
                return null;
            } 
        }
        
        /// <summary>
        /// Total booked quantity (e.g. over all attendants).
        /// Attention: only considers quantity for Regular registrations, e.g. for Coupons
        /// this is Zero.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public int TotalBookedQty => Attendants.Safe()
            .Where(x => x.RegistrationLevel == RegistrationLevel.Normal)
            .Sum(x => x.Quantity);

        /// <summary>
        /// Total quantity (e.g. over all attendants).
        /// This includes all except statuses Cancelled.
        /// WaitingList+, Reservation+
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public int TotalQty
        {
            get
            {
                // Only Cancelled attendants are left out; e.g. attendants at Normal with quantity
                // 2, WaitingList with 1 and Cancelled with 3 give 3 here, while TotalBookedQty
                // gives 2.
                if (Attendants.NotNullOrEmpty())
                {
                    return Attendants.Where(a => a.RegistrationLevel != RegistrationLevel.Cancelled)
                        .Sum(x => x.Quantity);
                }

                return 0;
            }
        }
        
        /// <summary>
        /// These tests use HasFlag, so a Type value that combines several bits makes more than one
        /// of IsCoupon, IsCourse and IsProduct true.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool IsCoupon => Type.HasFlag(OrderDetailType.Coupon);

        [Ignore]
        [IgnoreDataMember]
        public bool IsCourse => Type.HasFlag(OrderDetailType.Course);

        [Ignore]
        [IgnoreDataMember]
        public bool IsProduct => Type.HasFlag(OrderDetailType.Product);
        
        public bool HasRegistrationLevel(
            OrderDetailType articleType, params RegistrationLevel[] levels)
        {
            // True only when Type includes articleType and at least one attendant has one of the
            // given levels; a null or empty levels array always gives false.
            if (levels.IsNullOrEmpty())
            {
                return false;
            }
            return this.Type.HasFlag(articleType) &&
                   Attendants.Safe().Any(y => y.RegistrationLevel.IsIn(levels));
        }
        
        public bool HasOnlyRegistrationLevel(
            OrderDetailType articleType, params RegistrationLevel[] levels)
        {
            if (levels.IsNullOrEmpty())
            {
                return false;
            }
            // Uses All instead of Any, so a detail of the right type with no attendants, or a null
            // attendant list, returns true.
            return this.Type.HasFlag(articleType) &&
                   Attendants.Safe().All(y => y.RegistrationLevel.IsIn(levels));
        }

        /// <summary>
        /// Register, re-entry check
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool HasNormalRegistration => HasRegistrationLevel(
            OrderDetailType.Course, RegistrationLevel.Normal);
        
        /// <summary>
        /// The wrappers from here on pair a type with one level: course checks cover Normal,
        /// WaitingList, ProspectiveBuyer and Reservation, while product and coupon checks cover
        /// Normal only.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool HasOnlyRegularRegistrations => HasOnlyRegistrationLevel(
            OrderDetailType.Course, RegistrationLevel.Normal);

        [Ignore]
        [IgnoreDataMember]
        public bool HasWaitingList => HasRegistrationLevel(
            OrderDetailType.Course, RegistrationLevel.WaitingList);
        
        [Ignore]
        [IgnoreDataMember]
        public bool HasOnlyWaitingList => HasOnlyRegistrationLevel(
            OrderDetailType.Course, RegistrationLevel.WaitingList);
        
        [Ignore]
        [IgnoreDataMember]
        public bool HasProspectiveBuyerList => HasRegistrationLevel(
            OrderDetailType.Course, RegistrationLevel.ProspectiveBuyer);
        
        [Ignore]
        [IgnoreDataMember]
        public bool HasOnlyProspectiveBuyerList => HasOnlyRegistrationLevel(
            OrderDetailType.Course, RegistrationLevel.ProspectiveBuyer);

        [Ignore]
        [IgnoreDataMember]
        public bool HasReservation => HasRegistrationLevel(
            OrderDetailType.Course, RegistrationLevel.Reservation);

        [Ignore]
        [IgnoreDataMember]
        public bool HasOnlyReservation => HasOnlyRegistrationLevel(
            OrderDetailType.Course, RegistrationLevel.Reservation);

        [Ignore]
        [IgnoreDataMember]
        public bool HasProductBuy => HasRegistrationLevel(
            OrderDetailType.Product, RegistrationLevel.Normal);
        
        [Ignore]
        [IgnoreDataMember]
        public bool HasOnlyProductBuy => HasOnlyRegistrationLevel(
            OrderDetailType.Product, RegistrationLevel.Normal);
        
        [Ignore]
        [IgnoreDataMember]
        public bool HasCouponBuy => HasRegistrationLevel(
            OrderDetailType.Coupon, RegistrationLevel.Normal);
        
        [Ignore]
        [IgnoreDataMember]
        public bool HasOnlyCouponBuy => HasOnlyRegistrationLevel(
            OrderDetailType.Coupon, RegistrationLevel.Normal);

        /// <summary>
        /// True when any protocol's routing key contains both "changed" and "registrationlevel";
        /// string.Contains is case-sensitive, so keys in other casing do not match.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool RegistrationLevelChanged => Protocols.NotNullOrEmpty() &&
               Protocols.Any(x => x.RoutingKey.Contains("changed") &&
                                  x.RoutingKey.Contains("registrationlevel"));
        
        [Ignore]
        [IgnoreDataMember]
        public bool HasUserProtocols => this.GetProtocols(ProtocolRecipient.User).Any();
       
        
        /// <summary>
        /// Attendants at level None or SaleDone do not count, so a list holding only those gives
        /// false; NonEmptySubModules filters sub-modules with this.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool HasAttendants => !Attendants.IsNullOrEmpty() &&
                                     Attendants.Any(att =>
                                         att.RegistrationLevel != RegistrationLevel.None &&
                                         att.RegistrationLevel != RegistrationLevel.SaleDone);
        
        /// <summary>
        /// An attendant counts only when its OptionalItems list is non-null and has at least one
        /// entry.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool HasOptionalItems => !Attendants.IsNullOrEmpty() &&
                                        Attendants.Any(att => att.OptionalItems is { Count: > 0 });

        [Ignore]
        [IgnoreDataMember]
        public decimal? RegularFeeTotalWithOptionalItems
        {
            get
            {
                // Without optional items the regular total is returned as it is, including null.
                if (!HasOptionalItems)
                {
                    return Fees.RegularFeeTotal;
                }

                var regular = Fees.RegularFeeTotal;
                // Sum over nullable decimals skips nulls and yields 0 when there are none, so
                // optional always has a value and the result is null only when the regular total
                // is; e.g. a regular total of 100 with attendant optional totals 10 and 5 gives
                // 115.
                var optional = Attendants.Where(a => a.OptionalItemsTotalFee.HasValue)
                    .Sum(a => a.OptionalItemsTotalFee);
                if (regular.HasValue && optional.HasValue)
                {
                    return regular.Value + optional.Value;
                }
                return null;
            }
        }

        [Ignore]
        [IgnoreDataMember]
        public IEnumerable<AlternateFeeGroup> UsedAlternateFeeGroups
        {
            get
            {
                // As an iterator nothing runs until enumerated, and it yields nothing when the
                // course is not loaded, has no alternate fee groups, or there are no attendants.
                if (Course != null &&
                    Course.AlternateFeeGroups.NotNullOrEmpty() && Attendants.NotNullOrEmpty())
                {
                    // Attendant group names are looked up by the course's group Name; each
                    // distinct name is yielded once in attendant order, and names the course does
                    // not define are skipped.
                    var feeGroupDic = Course.AlternateFeeGroups.ToSafeDictionary(x => x.Name);
                    foreach (var feeGroup in Attendants
                                 .Where(x => !x.AlternateFeeGroup.IsNullOrEmpty())
                                 .Select(x => x.AlternateFeeGroup)
                                 .Distinct())
                    {
                        if (feeGroup.IsNullOrEmpty() || !feeGroupDic.ContainsKey(feeGroup))
                        {
                            continue;
                        }

                        yield return feeGroupDic[feeGroup];
                    }
                }
            }
        }

        [Ignore]
        [IgnoreDataMember]
        public bool HasCustomFeeText => !string.IsNullOrWhiteSpace(Course?.CustomFeeText);

        /// <summary>
        /// A null Course or null CustomFeeText gives false; the substring match is case-sensitive.
        /// </summary>
        public bool ContainsCustomFeeText(string value) => Course?.CustomFeeText?.Contains(value) ?? false;

        public bool HasTag(string testTag)
        {
            // A blank test tag never matches; otherwise tags compare ignoring case under the
            // current culture, and a null Course gives false.
            if (!string.IsNullOrWhiteSpace(testTag))
            {
                return Course?.Tags.Safe().Any(t =>
                    testTag.Equals(t, StringComparison.CurrentCultureIgnoreCase)) ?? false;
            }

            return false;
        }

        /// <summary>
        /// Tolerates a null list, null attendants and null DynamicData, treating each as having no
        /// data.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool HasAttendantDynamicData =>
            Attendants?.Any(att => att?.DynamicData?.Any() ?? false) ?? false;
        
        /// <summary>
        /// Notes that are only whitespace do not count.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool HasAttendantNote =>
            Attendants?.Any(att => !string.IsNullOrWhiteSpace(att.Note)) ?? false;

        /// <summary>
        /// A null Fees makes the whole negated expression null, which the ?? turns into false.
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool HasTaxes => !Fees?.IncludedTaxes.IsNullOrEmpty() ?? false;
        
        /// <summary>
        /// If this order detail is a Main Module (e.g. the main module that holds/contains sub-modules)
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool IsMainModule => SubModules2.NotNullOrEmpty();
        
        /// <summary>
        /// If this order detail is a Sub Module (e.g. a course that is contained with sub-modules in another
        /// Main Module/CourseOfferingTemplate)
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public bool IsSubmodule => MainModule != null && MainModule.SubModules2.NotNullOrEmpty();
        
        /// <summary>
        /// The non empty sub modules, e.g. the sub modules that have at least
        /// one attendant (and not the empty once)
        /// </summary>
        [Ignore]
        [IgnoreDataMember]
        public IEnumerable<InternalOrderDetail> NonEmptySubModules =>
            this.GetSubOrderDetails()
                .Where(od => od.HasAttendants);
    }
}
