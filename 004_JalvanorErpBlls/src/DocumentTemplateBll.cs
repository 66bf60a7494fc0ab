/*
 * Reads, saves and resets print document configuration per module name, forwarding each call to
 * DocumentTemplateDal. The module string is the only key, and a reset takes nothing else.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos.Print;
using System;

namespace Jalvanor.Erp.Blls
{
	public class DocumentTemplateBll
	{
		private readonly DocumentTemplateDal Dal;

		public DocumentTemplateBll(DocumentTemplateDal dal)
		{
			Dal = dal ?? throw new ArgumentNullException(nameof(dal));
		}

		public DocumentConfigDto GetConfig(string module)
		{
			return Dal.GetConfig(module);
		}

		public void SaveConfig(string module, DocumentConfigDto config)
		{
			Dal.SaveConfig(module, config);
		}

		public void ResetToDefault(string module)
		{
			Dal.ResetToDefault(module);
		}
	}
}
