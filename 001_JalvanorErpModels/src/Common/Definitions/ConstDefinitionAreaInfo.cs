/*
 * Gives one lazily created shared object whose AreaInfo list is filled once by InitAreaList during
 * construction; the constructor is private, so callers reach it only through Instance.
 */
using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Common.Definitions
{
    public partial class ConstDefinitionAreaInfo
    {
        public List<AreaInfo> AreaList
        {
            get
            {
                // Returns the live list, so any caller's edits are seen by all others.
                return _AreaList;
            }
        }
        ConstDefinitionAreaInfo()
        {
			// An existing list that already holds entries is kept rather than rebuilt.
			if (_AreaList == null||_AreaList.Count==0)
			{
				_AreaList = new List<AreaInfo>();
				InitAreaList(_AreaList);
			}
		}
        public static ConstDefinitionAreaInfo Instance
        {
            get
            {
                lock (obj)
                {
                    if (instance == null)
                    {
                        instance = new ConstDefinitionAreaInfo();
                    }
                    return instance;
                }
            }
        }
    }
}
