using Jalvanor.Erp.Models.Entites;
using Jalvanor.Erp.Windows.Service.Services;
using Microsoft.AspNetCore.Components;

namespace Jalvanor.Erp.Windows.Service.Pages.Pos;

/// <summary>
/// POS 销售主页面，支持整包装与拆零销售，键盘优先操作
/// </summary>
public partial class PosMain
{
}
