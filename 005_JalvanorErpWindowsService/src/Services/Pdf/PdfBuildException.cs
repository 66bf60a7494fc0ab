/*
 * Exception type that always carries both a message and an inner exception.
 */
using System;

namespace Jalvanor.Erp.Windows.Service.Services.Pdf;

public class PdfBuildException : Exception
{
    public PdfBuildException(string message, Exception inner)
        : base(message, inner)
    {
    }
}
