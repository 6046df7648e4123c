/*
 * Serves ServiceStack native-type requests, returning the raw metadata, generated C# code, or
 * generated Java code. For Java, the metadata is rewritten before code generation. Type-level
 * rules run first, then each property rule is applied to plain types, to operation request DTOs
 * and to operation response DTOs. The "Service" type is then removed, and the result goes to
 * CustomJavaGenerator. The rewrites change the metadata objects in place, so each rule sees the
 * edits made by the rules before it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ServiceStack;
using ServiceStack.NativeTypes;
using ServiceStack.NativeTypes.CSharp;
using ServiceStack.NativeTypes.TypeScript;

namespace cyvivan.Connect.NativeTypes
{
    [Restrict(VisibilityTo = RequestAttributes.None)]
    public class CustomNativeTypesService : Service
    {
        /// <summary>
        /// Every handler dereferences this to get both the config and the metadata, so it must be
        /// set before any Any method runs.
        /// </summary>
        public INativeTypesMetadata NativeTypesMetadata { get; set; }

        /// <summary>
        /// Rewrite rule for a whole type. A null or empty name constraint matches every type, and
        /// the optional predicate can narrow the match further.
        /// </summary>
        private class CustomTypeChange
        {
            private readonly string TypeNameConstraint;
            private readonly Func<MetadataType, bool> addionalCheck;
            private readonly Action<MetadataType> applyCustomChange;

            public CustomTypeChange(string typeNameConstraint, Action<MetadataType> applyChange, Func<MetadataType, bool> doesApplyCheck = null)
            {
                this.TypeNameConstraint = typeNameConstraint;
                this.applyCustomChange = applyChange;
                this.addionalCheck = doesApplyCheck;
            }

            public bool DoesApply(MetadataType mt)
            {
                return (TypeNameConstraint.IsNullOrEmpty() || (TypeNameConstraint == mt.Name))
                    && (addionalCheck == null || addionalCheck(mt));
            }

            /// <summary>
            /// Apply checks DoesApply again, so calling it on a type that does not match does
            /// nothing.
            /// </summary>
            public void Apply(MetadataType mt)
            {
                if (DoesApply(mt))
                {
                    applyCustomChange(mt);
                }
            }
        }

        /// <summary>
        /// Rewrite rule for properties, with three constraints: owner type name, property name and
        /// property type. A null or empty constraint acts as a wildcard. For example, (null, null,
        /// "List`1", predicate on GenericArgs == ["Lecturer"]) matches a List`1 property of any
        /// type whose only generic argument is Lecturer.
        /// </summary>
        private class CustomPropertyChange
        {
            private readonly string TypeNameConstraint;
            private readonly string PropertyNameConstraint;
            private readonly string PropertyTypeConstraint;
            private readonly Func<MetadataType, MetadataPropertyType, bool> addionalCheck;
            private readonly Action<MetadataType, MetadataPropertyType> applyCustomChange;

            public CustomPropertyChange(string typeNameConstraint, string propertyNameConstraint, string propertyTypeConstraint, Action<MetadataType, MetadataPropertyType> applyChange, Func<MetadataType, MetadataPropertyType, bool> doesApplyCheck = null)
            {
                this.TypeNameConstraint = typeNameConstraint;
                this.PropertyNameConstraint = propertyNameConstraint;
                this.PropertyTypeConstraint = propertyTypeConstraint;
                this.applyCustomChange = applyChange;
                this.addionalCheck = doesApplyCheck;
            }

            /// <summary>
            /// Checks only the owning type's name, so callers can preselect types before walking
            /// their properties.
            /// </summary>
            public bool DoesApply(MetadataType mt)
            {
                return (TypeNameConstraint.IsNullOrEmpty() || (TypeNameConstraint == mt.Name));
            }

            /// <summary>
            /// Checks the constraints in order: type name, then property name, then property type,
            /// and only then the optional predicate.
            /// </summary>
            public bool DoesApply(MetadataType mt, MetadataPropertyType mp)
            {
                if (DoesApply(mt))
                {
                    if (PropertyNameConstraint.IsNullOrEmpty() || (PropertyNameConstraint == mp.Name))
                    {
                        if (PropertyTypeConstraint.IsNullOrEmpty() || (PropertyTypeConstraint == mp.Type))
                        {
                            return addionalCheck == null || addionalCheck(mt, mp);
                        }
                    }
                }

                return false;
            }

            public void Apply(MetadataType mt, MetadataPropertyType mp)
            {
                if (DoesApply(mt, mp))
                {
                    applyCustomChange(mt, mp);
                }
            }
        }

        public MetadataTypes Any(TypesMetadata request)
        {
            // Fills in a missing BaseUrl from the current request before the config is built. Each
            // handler below does the same.
            if (request.BaseUrl == null)
                request.BaseUrl = base.Request.GetBaseUrl();

            var config = NativeTypesMetadata.GetConfig(request);
            return NativeTypesMetadata.GetMetadataTypes(base.Request, config);
        }

        /// <summary>
        /// Generate C# Native Types 
        /// </summary>
        [AddHeader(ContentType = MimeTypes.PlainText)]
        public object Any(TypesCSharp request)
        {
            if (request.BaseUrl == null)
                request.BaseUrl = base.Request.GetBaseUrl();

            var config = NativeTypesMetadata.GetConfig(request);
            var metadata = NativeTypesMetadata.GetMetadataTypes(base.Request, config);
            return new CSharpGenerator(config).GetCode(metadata, base.Request);
        }

        /// <summary>
        /// Generate Java Native Types 
        /// </summary>
        [AddHeader(ContentType = MimeTypes.PlainText)]
        public object Any(TypesJava request)
        {
            if (request.BaseUrl == null)
                request.BaseUrl = base.Request.GetBaseUrl();

            var config = NativeTypesMetadata.GetConfig(request);
            // Replacing the list with an empty one means no namespace is excluded, so
            // ServiceStack's own types stay in the output.
            if (config.AddServiceStackTypes)
            {
                config.IgnoreTypesInNamespaces = new();
            }

            var metadata = NativeTypesMetadata.GetMetadataTypes(base.Request, config);

            // Order must inherit a generic base with at least one type argument, or this rule
            // throws.
            List<CustomTypeChange> customTypeChange = new()
            {
                new CustomTypeChange("Order", t => t.Inherits.GenericArgs[0] = "OrderDetail2"),
            };

            // Order matters here. The SubModule.Courses rule runs before the generic
            // List`1-of-CourseDetails rule, so that property is already renamed when the later
            // rule checks it. Rules without a predicate write GenericArgs[0] directly, which
            // assumes the matched property has at least one generic argument.
            List<CustomPropertyChange> customPropertyChange = new()
            {
                new CustomPropertyChange(null, null, "List`1", (t, p) => { p.GenericArgs[0] = "SearchableLecturer";}, (t, p) => (p.GenericArgs.Length == 1 && p.GenericArgs[0] == "Lecturer")),
                new CustomPropertyChange(null, null, "List`1", (t, p) => { p.GenericArgs[0] = "SearchableLecturer"; }, (t, p) => (p.GenericArgs.Length == 1 && p.GenericArgs[0] == "CourseLecturer")),
                new CustomPropertyChange("CourseDetails", "Venues", null, (t, p) => { p.GenericArgs[0] = "SearchableVenue";}),
                new CustomPropertyChange("CourseDetails", "PortalCategoryIds", null, (t, p) => { p.GenericArgs[0] = "GlobalId";}),
                new CustomPropertyChange("SubModule", "Courses", null, (t, p) => { p.GenericArgs[0] = "SearchableCourseDetails";}),
                new CustomPropertyChange(null, null, "List`1", (t, p) => { p.GenericArgs[0] = "SearchableCourseStatus";}, (t, p) => (p.GenericArgs.Length == 1 && p.GenericArgs[0] == "CourseStatus")),
                new CustomPropertyChange(null, null, "List`1", (t, p) => { p.GenericArgs[0] = "SearchableCourseDetails";}, (t, p) => (p.GenericArgs.Length == 1 && p.GenericArgs[0] == "CourseDetails")),
                new CustomPropertyChange(null, "Course", "CourseDetails", (t, p) => { p.Type = "SearchableCourseDetails";}),
                new CustomPropertyChange(null, "Course", "CourseStatus", (t, p) => { p.Type = "SearchableCourseStatus";}),
                new CustomPropertyChange("SendEmail", "DataContextType", null, (t, p) => { p.Type = "String";}),
            };


            foreach (var typeChange in customTypeChange)
            {
                foreach (var type in metadata.Types.Where(t => typeChange.DoesApply(t)))
                {
                    typeChange.Apply(type);
                }
            }

            foreach (var propertyChange in customPropertyChange)
            {
                // Types with null or empty Properties are skipped before any property-level check
                // runs.
                foreach (var type in metadata.Types.Where(x => !x.Properties.IsNullOrEmpty() && propertyChange.DoesApply(x)))
                {
                    foreach (var prop in type.Properties.Where(p => propertyChange.DoesApply(type, p)))
                    {
                        propertyChange.Apply(type, prop);
                    }
                }

                // Now check the request/response types for the same type of propery update
                foreach (var type in metadata.Operations.Where(x => (x.Request != null) && !x.Request.Properties.IsNullOrEmpty() && propertyChange.DoesApply(x.Request)))
                {
                    foreach (var prop in type.Request.Properties.Where(p => propertyChange.DoesApply(type.Request, p)))
                    {
                        propertyChange.Apply(type.Request, prop);
                    }
                }

                // Now check the request/response types for the same type of propery update
                foreach (var type in metadata.Operations.Where(x => (x.Response != null) && !x.Response.Properties.IsNullOrEmpty() && propertyChange.DoesApply(x.Response)))
                {
                    foreach (var prop in type.Response.Properties.Where(p => propertyChange.DoesApply(type.Response, p)))
                    {
                        propertyChange.Apply(type.Response, prop);
                    }
                }
            }

            // Remove Service type from the metadata
            metadata.Types.RemoveAll(x => x.Name == "Service");

            try
            {
                // Unlike the C# path, the Java generator also receives NativeTypesMetadata.
                return new CustomJavaGenerator(config).GetCode(metadata, base.Request, NativeTypesMetadata);
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
