/*
 * Holds one counted group: a type key, its display name and the count.
 */
using System;

namespace Jalvanor.Erp.Models.Dtos
{
    public class GoodsTypeStatItem
    {
        /// <summary>
        /// Empty-string defaults keep both text fields non-null.
        /// </summary>
        public string Type { get; set; } = "";
        public string Name { get; set; } = "";
        public int Count { get; set; }
    }
}
