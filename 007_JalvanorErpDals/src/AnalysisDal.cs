/*
 * Part of the partial AnalysisDal class; it stores the current user given at construction.
 */
using System;
using Jalvanor.Erp.Models.Common.Interfaces;

namespace Jalvanor.Erp.Dals
{
    public partial class AnalysisDal : BaseDal
    {
        private readonly ICurrentUser CurrentUser;

        public AnalysisDal(ICurrentUser currentUser)
        {
            // A null argument throws here, so an instance built by this constructor never holds a
            // null user.
            CurrentUser = currentUser ?? throw new ArgumentNullException(nameof(currentUser));
        }
    }
}
