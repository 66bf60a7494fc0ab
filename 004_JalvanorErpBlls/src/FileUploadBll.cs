/*
 * GetIamgeList ignores its input and returns a newly constructed IntelligenceDto.
 */
using Jalvanor.Erp.Models.Dtos;

namespace Jalvanor.Erp.Blls;

public class FileUploadBll
{
	public IntelligenceDto GetIamgeList(IntelligenceDto input)
	{
		return new IntelligenceDto();
	}
}
