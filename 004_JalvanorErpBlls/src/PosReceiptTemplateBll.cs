/*
 * Reads, lists, saves and resets POS receipt templates and their configuration, keyed by receipt
 * type. Each member is an expression-bodied call to the injected data-access object.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos.Print;
using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Blls
{
    public class PosReceiptTemplateBll
    {
        private readonly PosReceiptTemplateDal Dal;
        public PosReceiptTemplateBll(PosReceiptTemplateDal dal) => Dal = dal ?? throw new ArgumentNullException(nameof(dal));

        public ReceiptConfigDto GetConfig(string receiptType) => Dal.GetConfig(receiptType);

        public PosReceiptTemplateDto GetTemplate(string receiptType) => Dal.GetTemplate(receiptType);

        public List<PosReceiptTemplateDto> GetAllTemplates() => Dal.GetAllTemplates();

        /// <summary>
        /// `templateName` defaults to null and is passed on as it is, so the data layer decides
        /// what a missing name means.
        /// </summary>
        public void SaveConfig(string receiptType, ReceiptConfigDto config, string templateName = null)
            => Dal.SaveConfig(receiptType, config, templateName);

        public void ResetToDefault(string receiptType) => Dal.ResetToDefault(receiptType);
    }
}
