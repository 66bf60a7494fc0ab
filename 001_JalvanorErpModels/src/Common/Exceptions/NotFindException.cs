/*
 * Exception that carries only a caller-supplied message, for data not found.
 */
using System;

namespace Jalvanor.Erp.Models.Common.Exceptions
{
    /// <summary>
    /// 未找到相关数据
    /// </summary>
    public class NotFindException : Exception
    {
        public NotFindException(string message) : base(message) { }
    }
}
