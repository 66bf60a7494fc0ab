/*
 * Forwards formula operations to TcmFormulaDal. It saves a formula, pages formulas, lists reusable
 * ones, fetches one by string id, and records a use with a dose count.
 */
using System;
using System.Collections.Generic;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;

namespace Jalvanor.Erp.Blls
{
    public class TcmFormulaBll
    {
        private readonly TcmFormulaDal Dal;
        /// <summary>
        /// Null dal throws ArgumentNullException at construction.
        /// </summary>
        public TcmFormulaBll(TcmFormulaDal dal)
        { Dal = dal ?? throw new ArgumentNullException(nameof(dal)); }

        /// <summary>
        /// Returns a string rather than the saved DTO; what that string holds is set by the Dal.
        /// </summary>
        public string SaveFormula(TcmFormulaDto dto)
            => Dal.SaveFormula(dto);

        /// <summary>
        /// Takes the same GetTcmFormulaParam as GetReuseList, but this one returns a PageList while
        /// GetReuseList returns a plain List with no paging wrapper.
        /// </summary>
        public PageList<TcmFormulaDto> GetFormulaList(GetTcmFormulaParam input)
            => Dal.GetFormulaList(input);

        /// <summary>复方复用列表</summary>
        public List<TcmFormulaDto> GetReuseList(GetTcmFormulaParam input)
            => Dal.GetReuseList(input);

        /// <summary>复方复用详情</summary>
        public TcmFormulaDto GetFormulaDetail(string id)
            => Dal.GetFormulaDetail(id);

        /// <summary>记录复方使用</summary>
        public void MarkFormulaUsed(string id, int doseCount)
            => Dal.MarkFormulaUsed(id, doseCount);
    }
}
