/*
 * A plain serializable record of four public string fields.
 */
using System;

namespace CalsaBex
{
	[Serializable]
	public class Site
	{
		public Site ()
		{
		}

		public string url;
		public string shortname;
		public string longname;
		public string desc;
		
	}
}
