/*
 * Forwards directory-version records to SYbdirectoryversionDal. It creates, deletes and pages
 * them, and reads or updates the version held for a given directory type.
 */
using System;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Blls
{
    public class SYbdirectoryversionBll
    {
        private readonly SYbdirectoryversionDal Dal;
        /// <summary>
        /// Null dal is rejected with ArgumentNullException naming "dal".
        /// </summary>
        public SYbdirectoryversionBll(SYbdirectoryversionDal dal)
        { Dal = dal ?? throw new ArgumentNullException(nameof(dal)); }

        public SYbdirectoryversionDto Create(CreateSYbdirectoryversionParam input)
            => Dal.Create(input);
        public bool Delete(BaseDeleteParam input)
            => Dal.Delete(input);

        public PageList<SYbdirectoryversionDto> GetSYbdirectoryversionList(BaseGetParam input)
        => Dal.GetSYbdirectoryversionList(input);

        /// <summary>
        /// Looks up by the directoryType string alone; the result for an unknown type is whatever
        /// the Dal returns.
        /// </summary>
        public string GetDirectoryVersion(string directoryType)
            => Dal.GetDirectoryVersion(directoryType);

        /// <summary>
        /// All four values travel as strings, updateDate included, so no date parsing or format
        /// check happens in this layer; the bool comes straight from the Dal.
        /// </summary>
        public bool UpdateDirectoryVersion(string versionNum, string versionName, string directoryType, string updateDate)
          => Dal.UpdateDirectoryVersion(versionNum, versionName, directoryType, updateDate);
    }
}
