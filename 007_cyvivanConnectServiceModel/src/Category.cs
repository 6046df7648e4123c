/*
 * Models a node in a category tree exchanged as a data contract: visibility and booking windows,
 * staff, a type, free-form dynamic fields and nested child categories. CategoryExtensions.Flatten
 * walks that tree so callers can treat it as one sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using ServiceStack;

namespace cyvivan.Connect.ServiceModel
{
	[DataContract]
	public class Category
	{
		[IgnoreDataMember]
		public GlobalId Id { get; set; }

		/// <summary>
		/// Serialized alias of Id. Id itself is excluded from the contract, so the value travels
		/// under the name GlobalId, and reading or writing either property touches the same stored
		/// value. GlobalParentId does the same for ParentId.
		/// </summary>
		[DataMember]
		public GlobalId GlobalId
		{
			get => Id;
			set => Id = value;
		}

		[DataMember]
		public DbChangeAction DbChangeAction { get; set; }

		[IgnoreDataMember]
		public GlobalId ParentId { get; set; }

		[DataMember]
		public GlobalId GlobalParentId
		{
			get => ParentId;
			set => ParentId = value;
		}

		[DataMember]
		public string Type { get; set; }

		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public string Meta { get; set; }

		[DataMember]
		public int? Order { get; set; }

		[DataMember]
		public bool Visible { get; set; }

		[DataMember]
		public DateTime? VisibleFrom { get; set; }

		[DataMember]
		public DateTime? VisibleTo { get; set; }

		[DataMember]
		public bool Bookable { get; set; }

		[DataMember]
		public DateTime? BookableFrom { get; set; }

		[DataMember]
		public DateTime? BookableTo { get; set; }

        [DataMember]
		public List<Category> Children { get; set; }

		[DataMember]
		[ApiMember(Name = "Staff",
			IsRequired = true,
			Description = "List of staff",
			DataType = "List<CategoryStaffer>")]
		public List<CategoryStaffer> Staff { get; set; }

		[DataMember]
		[ApiMember(Name = "CategoryType",
			IsRequired = true,
			Description = "Category type",
			DataType = "CategoryType")]
		public CategoryType CategoryType { get; set; }

		[DataMember]
		[XmlIgnore]
		[ApiMember(Name = "DynamicData",
			IsRequired = false,
			Description = "Dynamic fields for extra content.",
			DataType = "IDictionary<string, object>")]
		public IDictionary<string, object> DynamicData { get; set; }


		public Category()
		{
			Children = new List<Category>();
		}


		public override string ToString()
		{
			return string.Format("{0}-{1}: {2}", Id, ParentId, Name);
		}
	}


	public static class CategoryExtensions
	{
		/// <summary>
		/// Yields the tree in depth-first pre-order: the node itself, then each child's whole
		/// subtree in list order. For A with children B (which holds D) and C, the order is A, B,
		/// D, C. A null root yields nothing, and null Children simply ends that branch instead of
		/// throwing.
		/// </summary>
		public static IEnumerable<Category> Flatten(this Category root)
		{
			if (root != null)
			{
				yield return root;

				if (root.Children != null)
				{
					foreach (var child in root.Children.SelectMany(x => x.Flatten()))
					{
						yield return child;
					}
				}
			}
		}
	}
}
