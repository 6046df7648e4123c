/*
 * Attaches variation groups to courses that are already loaded and keyed in a dictionary.
 * LoadVariations reads a configured template query and runs it through the context's DbContext.
 * For each returned key that matches a course, it replaces that course's Variations with groups
 * built from the returned rows. Rows are grouped by GroupId, and each row becomes a
 * CourseVariation whose fee may be overridden from the course's alternate fee groups. Afterwards,
 * an "attendanceMode" group or, failing that, a "parentChildMode" group is given a default
 * variation at its head.
 */
using System.Collections.Generic;
using System.Linq;
using ServiceStack;
using ServiceStack.Logging;
using cyvivan.Connect.ServiceModel;

namespace cyvivan.Connect.ServiceInterface
{
    public abstract partial class CourseRepositoryBase : ICourseRepository
    {
        private void LoadVariations(ICourseDetailsQueryContext ctx, Dictionary<string, CourseDetails> courses)
        {
            // A null query or blank statement leaves every course's Variations as they were.
            var q = ConfigurationManager.SqlTemplates.GetQuery("CourseDetails", "CourseVariations", SqlCommandType.Query);
            if (q != null && !string.IsNullOrWhiteSpace(q.Statement))
            {
                // Custom queries skip the version check; only the built-in template needs the
                // minimum database version, and without it a warning is logged and nothing is
                // loaded.
                if (!q.IsCustom && !HasMinDbVersion(s_privoria42079, s_privoria50211, s_lissy200401))
                {
                    s_log.Warn("Course variations query requires PrivoriaSQL version 4.20.79 / 5.2.11 => Skip.");
                    return;
                }

                // Each entry pairs a course key with that course's variation rows; keys with no
                // course in the dictionary are ignored.
                foreach (var kv in ctx.DbContext.GetReferences<CourseVariationDto>(q, ctx.Variables, ctx.Parameters))
                {
                    if (courses.TryGetValue(kv.Key, out var course))
                    {
                        // This replaces, rather than merges with, any Variations already on the
                        // course. GroupBy keeps the order in which each GroupId first appears.
                        course.Variations = kv.Value.GroupBy(x => x.GroupId).Select(x =>
                        {
                            // Name, PickMin, PickMax and Internal come from the group's first row
                            // only, so differing values on later rows of the same group are
                            // dropped.
                            var first = x.First();
                            return new CourseVariationGroup
                            {
                                Id = x.Key,
                                Name = first.GroupName,
                                PickMin = first.PickMin,
                                PickMax = first.PickMax,
                                Internal = first.Internal,
                                Details = x.Select(y =>
                                {
                                    // The name match is case-insensitive and takes the first
                                    // alternate fee group with that name. A blank or unmatched
                                    // FeeGroupName keeps the row's own RegularFee.
                                    if (!string.IsNullOrWhiteSpace(y.FeeGroupName) && course.AlternateFeeGroups.TryGetFirstOrDefault(z => y.FeeGroupName.EqualsIgnoreCase(z.Name), out var altFe))
                                    {
                                        // This changes the row object itself before its values are
                                        // copied into the new variation.
                                        y.RegularFee = altFe.RegularFee;
                                    }

                                    return new CourseVariation
                                    {
                                        Id = y.Id,
                                        Name = y.Name,
                                        FeeGroupName = y.FeeGroupName,
                                        Description = y.Description,
                                        RegularFee = y.RegularFee,
                                        CurAttend = y.CurAttend,
                                        MaxAttend = y.MaxAttend,
                                        BookableIconClassHint = y.BookableIconClassHint,
                                        BookableLabelClassHint = y.BookableLabelClassHint,
                                        Availability = BookingExtensions.ComputeAvailability(ConfigurationManager, y.CurAttend, y.MaxAttend, course.FewsSeatsLeftThreshold, GetMinQty(course, true), false)
                                    };
                                }).ToList()
                            };
                        }).ToList();

                        // Only one group is handled: when attendanceMode exists, a parentChildMode
                        // group on the same course is left untouched.
                        if (course.TryGetVariationGroup("attendanceMode", out var cvg))
                        {
                            // "virtual" default variation; FeeGroupName is supposed to be empty!
                            if (!cvg.TryGetVariation("offline", out var cv))
                            {
                                // Inserted at index 0 so the default comes first; its fee and
                                // attendance figures are taken from the course, not from any row.
                                cvg.Details.Insert(0, new CourseVariation
                                {
                                    Id = "offline",
                                    Name = "Präsenz",
                                    Description = "Teilnahme vor Ort",
                                    FeeGroupName = string.Empty,
                                    RegularFee = course.RegularFee,
                                    IsDefault = true,
                                    CurAttend = course.CurAttend,
                                    MaxAttend = course.MaxAttend,
                                    Availability = AvailabilityEnum.None
                                });
                            }
                            else
                            {
                                // An existing row with this id becomes the default. Resetting
                                // RegularFee to the course fee discards any alternate-fee override
                                // applied above, while its CurAttend and MaxAttend stay as loaded.
                                cv.FeeGroupName = string.Empty;
                                cv.RegularFee = course.RegularFee;
                                cv.IsDefault = true;
                                cv.Availability = AvailabilityEnum.None;
                            }
                        }
                        else if (course.TryGetVariationGroup("parentChildMode", out var cvh))
                        {
                            // "virtual" default variation; FeeGroupName is supposed to be empty!
                            if (!cvh.TryGetVariation("parent", out var cv))
                            {
                                // Mirrors the attendanceMode branch for the "parent" variation,
                                // also inserted first with course-level figures.
                                cvh.Details.Insert(0, new CourseVariation
                                {
                                    Id = "parent",
                                    Name = "Elternteil",
                                    FeeGroupName = string.Empty,
                                    RegularFee = course.RegularFee,
                                    IsDefault = true,
                                    CurAttend = course.CurAttend,
                                    MaxAttend = course.MaxAttend,
                                    Availability = AvailabilityEnum.None
                                });
                            }
                            else
                            {
                                // As in the attendanceMode branch, an existing row loses its fee
                                // group and any alternate fee.
                                cv.FeeGroupName = string.Empty;
                                cv.RegularFee = course.RegularFee;
                                cv.IsDefault = true;
                                cv.Availability = AvailabilityEnum.None;
                            }
                        }
                    }
                }
            }
        }
    }
}
