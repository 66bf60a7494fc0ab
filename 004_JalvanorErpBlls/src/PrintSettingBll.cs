/*
 * Lists, reads and sets print-template settings per module by forwarding each call to the injected
 * data-access object.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params.Common;
using System;

namespace Jalvanor.Erp.Blls
{
    public class PrintSettingBll
    {
        private readonly PrintSettingDal Dal;
        public PrintSettingBll(PrintSettingDal dal) => Dal = dal ?? throw new ArgumentNullException(nameof(dal));

        public PageList<PrintTemplateSettingDto> GetPrintSettingList(BaseGetParam input)
        {
            return Dal.GetPrintSettingList(input);
        }

        /// <summary>
        /// Takes the same base query parameter as the list methods and returns one settings DTO
        /// chosen by the data layer.
        /// </summary>
        public PrintTemplateSettingDto GetDefaultPrintSetting(BaseGetParam input)
        {
            return Dal.GetDefaultPrintSetting(input);
        }

        /// <summary>
        /// Returns nothing, so whether the change succeeded shows only through an exception from
        /// the data layer.
        /// </summary>
        public void SetDefaultPrintSetting(string moduleName, Guid templateId)
        {
            Dal.SetDefaultPrintSetting(moduleName, templateId);
        }

        public PageList<PrintTemplateSettingDto> GetAllModulePrintSettings(BaseGetParam input)
        {
            return Dal.GetAllModulePrintSettings(input);
        }
    }
}
