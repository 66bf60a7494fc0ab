/*
 * Provides a form input for choosing a device by id and name through a BootstrapBlazor SelectTable
 * popup. The current tenant's non-deleted devices are loaded once during initialization into an
 * in-memory list. Search and paging in the popup are then done against that list.
 * SyncSelectedFromValues maps the bound IdValue/NameValue to a row, or to a name-only row when
 * none matches. OnDeviceSelected writes the chosen row's id and name back through their Changed
 * callbacks and raises OnSelected.
 */
using BootstrapBlazor.Components;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Entites;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    /// <summary>
    /// 仪器设备公共选择输入组件
    /// 用于在表单中选择仪器设备(SelectTable 弹出表格选择)
    /// </summary>
    public class DevicePickerInput : ComponentBase
    {
        /// <summary>
        /// Supplies the TenantId that LoadData filters on.
        /// </summary>
        [Inject]
        private ICurrentUser CurrentUser { get; set; }

        [Inject]
        private QualityViewDal QualityViewDal { get; set; }

        /// <summary>
        /// 设备ID 值
        /// </summary>
        [Parameter]
        public string IdValue { get; set; }

        /// <summary>
        /// 设备ID 值变化回调
        /// </summary>
        [Parameter]
        public EventCallback<string> IdValueChanged { get; set; }

        /// <summary>
        /// 设备名称 值
        /// </summary>
        [Parameter]
        public string NameValue { get; set; }

        /// <summary>
        /// 设备名称 值变化回调
        /// </summary>
        [Parameter]
        public EventCallback<string> NameValueChanged { get; set; }

        /// <summary>
        /// 选中回调
        /// </summary>
        [Parameter]
        public EventCallback<GspDeviceDto> OnSelected { get; set; }

        /// <summary>
        /// 禁用状态
        /// </summary>
        [Parameter]
        public bool Disabled { get; set; } = false;

        /// <summary>
        /// 占位符
        /// </summary>
        [Parameter]
        public string Placeholder { get; set; } = "请选择仪器设备";

        /// <summary>
        /// Filled only by LoadData and left empty if loading fails. Matching and popup queries read
        /// only this list.
        /// </summary>
        private List<GspDeviceDto> DeviceList = new List<GspDeviceDto>();
        private bool DataLoaded = false;
        private GspDeviceDto SelectedDevice = null;

        /// <summary>
        /// Returns an empty string for a null row, so a cleared selection shows the placeholder.
        /// </summary>
        private string GetDisplayText(GspDeviceDto item) => item?.DeviceName ?? string.Empty;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "device-picker-input");
            builder.OpenComponent<SelectTable<GspDeviceDto>>(2);
            builder.AddAttribute(3, "Value", SelectedDevice);
            // SelectTable calls this with the chosen row, or with null when cleared (IsClearable
            // is true).
            builder.AddAttribute(4, "OnValueChanged", new Func<GspDeviceDto, Task>(OnDeviceSelected));
            builder.AddAttribute(5, "OnQueryAsync", new Func<QueryPageOptions, Task<QueryData<GspDeviceDto>>>(OnQueryAsync));
            builder.AddAttribute(6, "GetTextCallback", new Func<GspDeviceDto, string>(GetDisplayText));
            builder.AddAttribute(7, "PlaceHolder", Placeholder);
            builder.AddAttribute(8, "IsClearable", true);
            builder.AddAttribute(9, "ShowSearch", true);
            builder.AddAttribute(10, "ShowEmpty", true);
            builder.AddAttribute(11, "Height", 420);
            builder.AddAttribute(12, "TableMinWidth", (int?)600);
            builder.AddAttribute(13, "IsDisabled", Disabled);
            // The column fragment is built per row context. Starting sequences of 15, 22, 29, 36
            // and 43 are spaced by 7, so each AddColumn's range of sequence to sequence+5 never
            // overlaps the next.
            builder.AddAttribute(14, "TableColumns", (RenderFragment<GspDeviceDto>)(context => columns =>
            {
                // Each setter writes into the row object itself, and the expression gives the
                // column its field identity.
                AddColumn(columns, 15, "设备名称", 160, context.DeviceName, v => context.DeviceName = v, () => context.DeviceName);
                AddColumn(columns, 22, "设备编号", 120, context.DeviceSN, v => context.DeviceSN = v, () => context.DeviceSN);
                AddColumn(columns, 29, "型号", 120, context.DeviceModel, v => context.DeviceModel = v, () => context.DeviceModel);
                AddColumn(columns, 36, "使用部门", 120, context.UsageDepartment, v => context.UsageDepartment = v, () => context.UsageDepartment);
                AddColumn(columns, 43, "状态", 80, context.DeviceStatus, v => context.DeviceStatus = v, () => context.DeviceStatus);
            }));
            builder.CloseComponent();
            builder.CloseElement();
            // The style block is emitted after the wrapper div so the wrapper fills its container.
            builder.AddMarkupContent(50, "<style>\r\n    .device-picker-input { width: 100%; }\r\n</style>");
        }

        /// <summary>
        /// 添加一列表格列(文本、宽度与字段绑定)
        /// </summary>
        private void AddColumn(RenderTreeBuilder builder, int sequence, string text, int width, string value, Action<string> setter, Expression<Func<string>> expression)
        {
            // Uses six consecutive sequence numbers, from sequence to sequence+5.
            builder.OpenComponent<TableColumn<GspDeviceDto, string>>(sequence);
            builder.AddAttribute(sequence + 1, "Text", text);
            builder.AddAttribute(sequence + 2, "Width", (int?)width);
            builder.AddAttribute(sequence + 3, "Field", value);
            builder.AddAttribute(sequence + 4, "FieldChanged", EventCallback.Factory.Create<string>(this, setter));
            builder.AddAttribute(sequence + 5, "FieldExpression", expression);
            builder.CloseComponent();
        }

        /// <summary>
        /// The device list must be loaded before matching, otherwise Id and name lookups against
        /// the empty list would fall through to a name-only row.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadData();
            SyncSelectedFromValues();
        }

        protected override void OnParametersSet()
        {
            SyncSelectedFromValues();
        }

        /// <summary>
        /// 根据 IdValue/NameValue 同步选中的设备
        /// 存在的设备直接匹配;不存在的设备也构造一条最简记录用于回显
        /// </summary>
        private void SyncSelectedFromValues()
        {
            // With neither an id nor a name bound, nothing is selected.
            if (string.IsNullOrEmpty(IdValue) && string.IsNullOrEmpty(NameValue))
            {
                SelectedDevice = null;
                return;
            }

            SelectedDevice = null;

            // 1) 按 Id 匹配
            if (!string.IsNullOrEmpty(IdValue))
            {
                // The bound string is compared with the entity Id's ToString(), so it must use the
                // same textual form.
                SelectedDevice = DeviceList.FirstOrDefault(u => u.Id.ToString() == IdValue);
            }

            // 2) 按 名称 匹配
            if (SelectedDevice == null && !string.IsNullOrEmpty(NameValue))
            {
                // If several devices share a name, the first one in DeviceName order wins.
                SelectedDevice = DeviceList.FirstOrDefault(u => u.DeviceName == NameValue);
            }

            // 3) 都不匹配时构造最简 Dto 仅用于显示(避免下拉丢失当前值)
            if (SelectedDevice == null && !string.IsNullOrEmpty(NameValue))
            {
                // The placeholder row keeps a default Id, so it only echoes the name. Choosing a
                // real row replaces it.
                SelectedDevice = new GspDeviceDto()
                {
                    DeviceName = NameValue ?? string.Empty,
                };
            }
        }

        /// <summary>
        /// 选中设备回调
        /// </summary>
        private async Task OnDeviceSelected(GspDeviceDto device)
        {
            SelectedDevice = device;
            // A null device (a cleared selection) yields a null id and name, which are then
            // propagated as null.
            var newId = device?.Id.ToString();
            var newName = device?.DeviceName;
            // Id and name callbacks fire only on change, but OnSelected is raised on every
            // selection, including null.
            if (IdValue != newId)
            {
                IdValue = newId;
                await IdValueChanged.InvokeAsync(IdValue);
            }
            if (NameValue != newName)
            {
                NameValue = newName;
                await NameValueChanged.InvokeAsync(NameValue);
            }
            await OnSelected.InvokeAsync(device);
        }

        /// <summary>
        /// 弹窗表格查询
        /// </summary>
        private Task<QueryData<GspDeviceDto>> OnQueryAsync(QueryPageOptions options)
        {
            IEnumerable<GspDeviceDto> items = DeviceList.AsEnumerable();

            // 搜索过滤
            if (!string.IsNullOrWhiteSpace(options.SearchText))
            {
                var keyword = options.SearchText;
                // Case-insensitive substring match on name, serial number or model. Null fields
                // never match, and department and status are not searched.
                items = items.Where(u =>
                    (u.DeviceName?.Contains(keyword, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (u.DeviceSN?.Contains(keyword, StringComparison.OrdinalIgnoreCase) ?? false) ||
                    (u.DeviceModel?.Contains(keyword, StringComparison.OrdinalIgnoreCase) ?? false)
                );
            }

            // Counted before paging, so TotalCount is the number of filtered rows.
            int totalCount = items.Count();

            // 分页
            if (options.PageItems > 0)
            {
                // PageIndex is treated as 1-based. For example, page 2 with 20 items skips 20 and
                // takes 20.
                items = items.Skip((options.PageIndex - 1) * options.PageItems).Take(options.PageItems);
            }

            return Task.FromResult(new QueryData<GspDeviceDto>()
            {
                Items = items.ToList(),
                TotalCount = totalCount,
                IsSearch = !string.IsNullOrWhiteSpace(options.SearchText),
                IsFiltered = !string.IsNullOrWhiteSpace(options.SearchText),
            });
        }

        /// <summary>
        /// 加载数据
        /// 直接通过 FreeSql 查询设备数据,按当前租户与删除标记过滤、按设备名称排序;
        /// 查询失败时置为空列表。
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                           // The query runs on a thread-pool thread. It keeps rows of the current
                           // tenant that are not deleted, sorts them by DeviceName, and maps them
                           // to GspDeviceDto.
                           DeviceList = await Task.Run<List<GspDeviceDto>>(() =>
                               OrmDb.Instance.Fsql.Select<GspDeviceEntity>()
                                  .Where(x => x.TenantId == CurrentUser.TenantId
                                           && x.IsDeleted == false)
                                    .OrderBy(x => x.DeviceName)
                                  .ToList<GspDeviceDto>());
                           DataLoaded = true;
            }
            catch
            {
                // Any failure leaves an empty list, so the popup shows no rows and only name-only
                // echoes can appear.
                DeviceList = new List<GspDeviceDto>();
            }
        }
    }
}
