/*
 * Extends the goods image entity with the image held as a Base64 string.
 */
using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Entites;

namespace Jalvanor.Erp.Models.Dtos
{

    [Table(DisableSyncStructure = true)]
    public class GoodsBaseinfoImageDto : GoodsBaseinfoImageEntity
    {
        /// <summary>
        /// Starts empty rather than null.
        /// </summary>
        public string ImageBase64 { get; set; } = string.Empty;
    }
}
