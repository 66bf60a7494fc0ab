/*
 * Delete request with no members beyond those BaseDeleteParam defines.
 */
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    public class DeleteGoodsFirstApvtableParam : BaseDeleteParam
    {
    }
}
