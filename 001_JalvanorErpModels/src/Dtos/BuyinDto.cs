/*
 * Minimal id, name and description shape; FreeSql table structure sync is disabled for it.
 */
using FreeSql.DataAnnotations;
using System;

namespace Jalvanor.Erp.Models.Dtos
{
    [Table(DisableSyncStructure = true)]
    public class BuyinDto
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }
}
