using System;
using System.Collections.Generic;
using TORSADEX.HR.HRIS.CORESPONDENCE.CORE;
using TORSADEX.HR.HRIS.CORESPONDENCE.DATA;

namespace TORSADEX.HR.HRIS.CORESPONDENCE.BUSINESSLOGIC
{
    internal class EntitiesBL : IBLEntities
    {
        /// <summary>
        /// The names of the entity's properties with these key flags, e.g. (employee, 1, 0) gives
        /// EMP_ID.
        /// </summary>
        public List<String> GetPK(int _EntityId, int _IsPrimaryKey, int _IsForeignKey)
        {
            return new CorespondenceData().GetPropertyNames(_EntityId, _IsPrimaryKey, _IsForeignKey);
        }

        /// <summary>
        /// The property name that a bookmark title stands for (e.g. Date gives today); a title with
        /// no property is its own name.
        /// </summary>
        public String GetNameByTitle(String _Title)
        {
            String name = new CorespondenceData().GetPropertyName(_Title);
            return name ?? _Title;
        }
    }
}
