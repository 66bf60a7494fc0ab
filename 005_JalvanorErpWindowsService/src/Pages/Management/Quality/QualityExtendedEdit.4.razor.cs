using AntDesign;
using BootstrapBlazor.Components;
using Jalvanor.Erp.CommonUtils;
using Jalvanor.Erp.Dtos;
using Jalvanor.Erp.Dtos.Quality;
using Mapster;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Jalvanor.Erp.Windows.Service.Pages.Management.Quality
{
    [Route("/management/quality/edit/drug-maintenance/{Id?}")]
    [Route("/management/quality/edit/device-maintenance/{Id?}")]
    [Route("/management/quality/edit/cleaning-qingdou/{Id?}")]
    [Route("/management/quality/edit/cleaning-zhuangdou/{Id?}")]
    [Route("/management/quality/edit/sanitation/{Id?}")]
    [Route("/management/quality/edit/temp-humidity/{Id?}")]
    [Route("/management/quality/edit/display-plan/{Id?}")]
    [Route("/management/quality/display/edit/{Id?}")]
    [Route("/management/quality/edit/staff-training/{Id?}")]
    [Route("/management/quality/edit/staff-exam/{Id?}")]
    [Route("/management/quality/staff-medical/edit/{Id?}")]
    [Route("/management/quality/edit/batch-prohibition/{Id?}")]
    [Route("/management/quality/edit/receiving-record/{Id?}")]
    [Route("/management/quality/edit/defective-drug/{Id?}")]
    [Route("/management/quality/edit/quality-file/{Id?}")]
    [Route("/management/quality/edit/after-sales/{Id?}")]
    public partial class QualityExtendedEdit : ComponentBase
    {
    }
}
