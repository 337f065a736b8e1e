/*
 * Holds a named page URL with three lists of Menu entries and looks up in-app actions by name.
 */
using System.Collections.Generic;

namespace CalsaBex
{
	public class Category
	{		

		public string pageURL {
			get;
			set;
		}
		public string Name {
			get;
			set;
		}		
		public List<Menu> SubCategories {
			get;
			set;
		}		
		public List<Menu> SecondaryActions {
			get;
			set;
		}

		public List<Menu> InappActions {
			get;
			set;
		}


		public Category ( string name,
						  string url, 
						  List<Menu> SubCategories, 
						  List<Menu> SecondaryActions,
		                  List<Menu> InappActions)
		{
			Name = name;	
			pageURL = url;				
			this.SubCategories = SubCategories;
			this.SecondaryActions = SecondaryActions;
			this.InappActions = InappActions;
		}


		/// <summary>
		/// This and the next constructor create empty SecondaryActions and InappActions lists, and
		/// the next adds its single subcategory only when it is not null; the first constructor
		/// stores its lists as given, so they may be null.
		/// </summary>
		public Category (string name, string url, List<Menu> subCategories)
		{
			Name = name;
			pageURL = url;
			SubCategories = subCategories;
			SecondaryActions = new List<Menu>(0);
			InappActions = new List<Menu>(0);
		}


		public Category (string name, string url, Menu subCategory)
		{
			Name = name;
			pageURL = url;
			SubCategories = new List<Menu> (0);
			if (subCategory != null) {
				SubCategories.Add (subCategory);
			}
			SecondaryActions = new List<Menu>(0);
			InappActions = new List<Menu>(0);
		}


		/// <summary>
		/// Returns the first in-app action whose name equals actionID exactly, or null when none
		/// matches or the list is null.
		/// </summary>
		public Menu getInAppAction(string actionID) {
			if (InappActions == null) {
				return null;
			}
			foreach (var iAction in InappActions) {
				if (iAction.name == actionID) {
					return iAction;
				}
			}
			return null;
		}


	}

}
