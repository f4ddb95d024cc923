/*
 * Root object of a suggestions document: a Query element followed by a Section array of Item
 * entries. The constructor creates the list, so items can be added to Section right away.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace ZalleVo.IE_Extensions
{
	[XmlRootAttribute(Namespace="http://schemas.microsoft.com/Search/2008/suggestions")]
	public class SearchSuggestion
	{
		private string _Query;
		private List<Item> _Section;
		public SearchSuggestion()
		{
			this._Section = new List<Item>();
		}

        [XmlElement]
		public string Query
		{
			get
			{
				return this._Query;
			}
			set
			{
				this._Query = value;
			}
		}

        [XmlArray]
		public List<Item> Section
		{
			get
			{
				return _Section;
			}
			set
			{
				
			}
		}
	}
}
