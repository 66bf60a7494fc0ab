/*
 * Wraps the generic EntitySelect dropdown for suppliers. The current Value and the callbacks are
 * passed into EntitySelect, which calls SearchSupplierAsync for paged keyword lookups and
 * ResolveSupplierAsync to turn the bound Id string back into a supplier for display. Choices come
 * back through OnInnerValueChanged, which stores the new Id and raises ValueChanged for two-way
 * binding, and through OnInnerSelected, which raises OnSelected. Each dropdown row shows code,
 * name and contact passed through r.Highlight, plus a licence-expiry cell styled by how close the
 * date is. Both lookups run the blocking SupplierDal.GetSupplierList call on a pool thread.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models;
using Jalvanor.Erp.Models.Dtos;
using Jalvanor.Erp.Models.Params;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Task = System.Threading.Tasks.Task;

namespace Jalvanor.Erp.Windows.Service.Shared.Components
{
    /// <summary>
    /// 供货商选择：基于 EntitySelect 的下拉检索列表，按编码 / 名称 / 联系人分页检索。
    /// Value / ValueChanged 使用供货商 Id。
    /// </summary>
    public class SupplierSelect : ComponentBase
    {
        /// <summary>
        /// Set by dependency injection before the component renders; the null! only quiets the
        /// nullability check until then.
        /// </summary>
        [Inject] private SupplierDal SupplierDal { get; set; } = null!;

        /// <summary>当前选中的供货商 Id（可空）。</summary>
        [Parameter] public string? Value { get; set; }

        [Parameter] public EventCallback<string?> ValueChanged { get; set; }

        /// <summary>用户选定供货商后的回调，返回整个供货商对象。</summary>
        [Parameter] public EventCallback<SupplierDto> OnSelected { get; set; }

        [Parameter] public bool Disabled { get; set; }
        [Parameter] public bool AllowClear { get; set; } = true;
        [Parameter] public string? Placeholder { get; set; } = "请选择供货商";
        [Parameter] public string? Title { get; set; } = "选择供货商";

        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "style", "width: 100%; min-width: 200px;");
            __builder.OpenComponent<EntitySelect<SupplierDto>>(2);
            __builder.AddAttribute(3, "Value", Value);
            __builder.AddAttribute(4, "ValueChanged", EventCallback.Factory.Create<string?>(this, OnInnerValueChanged));
            // The numeric Id is turned into a string to match the string Value, and this same
            // string is what ResolveSupplierAsync later receives to find the supplier.
            __builder.AddAttribute(5, "ValueField", new Func<SupplierDto, string>(s => s.Id.ToString()));
            __builder.AddAttribute(6, "TextField", new Func<SupplierDto, string>(s => s.SupplierName ?? string.Empty));
            __builder.AddAttribute(7, "OnSearchAsync", new Func<EntitySelectQuery, Task<EntitySelectResult<SupplierDto>>>(SearchSupplierAsync));
            __builder.AddAttribute(8, "ResolveSelectedAsync", new Func<string?, Task<SupplierDto?>>(ResolveSupplierAsync));
            __builder.AddAttribute(9, "OnSelected", EventCallback.Factory.Create<SupplierDto?>(this, OnInnerSelected));
            __builder.AddAttribute(10, "Placeholder", Placeholder);
            __builder.AddAttribute(11, "SearchPlaceholder", "输入供货商编码 / 名称 / 联系人检索");
            __builder.AddAttribute(12, "Disabled", Disabled);
            __builder.AddAttribute(13, "AllowClear", AllowClear);
            __builder.AddAttribute(14, "DropdownWidth", 520);
            __builder.AddAttribute(15, "DropdownHeight", 320);
            __builder.AddAttribute(16, "PageSize", 10);
            __builder.AddAttribute(17, "ColGroup", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(18, "<col style=\"width:92px\">\n            <col>\n            <col style=\"width:80px\">\n            <col style=\"width:110px\">");
            }));
            __builder.AddAttribute(19, "HeaderRow", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(20, "<th>编码</th>\n            ");
                __builder2.AddMarkupContent(21, "<th>供货商名称</th>\n            ");
                __builder2.AddMarkupContent(22, "<th>联系人</th>\n            ");
                __builder2.AddMarkupContent(23, "<th>许可证到期</th>");
            }));
            __builder.AddAttribute(24, "RowTemplate", (RenderFragment<EntityRowContext<SupplierDto>>)(r => __builder2 =>
            {
                __builder2.OpenElement(25, "td");
                __builder2.AddAttribute(26, "class", "es-col-code");
                __builder2.AddContent(27, r.Highlight(r.Item.SupplierCode));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(28, "\n            ");
                __builder2.OpenElement(29, "td");
                __builder2.AddAttribute(30, "title", r.Item.SupplierName);
                __builder2.AddContent(31, r.Highlight(r.Item.SupplierName));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(32, "\n            ");
                __builder2.OpenElement(33, "td");
                __builder2.AddAttribute(34, "class", "es-col-muted");
                __builder2.AddContent(35, r.Highlight(r.Item.ContactPerson));
                __builder2.CloseElement();
                __builder2.AddMarkupContent(36, "\n            ");
                __builder2.OpenElement(37, "td");
                var expDate = r.Item.LicenseExpiryDate;
                // A default DateTime means no expiry date. It is never expired or soon, so it gets
                // es-expiry-ok and shows "-". Otherwise a date before today is expired, and a date
                // 0 to 60 whole days ahead is soon. For example, today+60 is soon, today+61 is ok,
                // and today-1 is expired.
                var isExpired = expDate != default && expDate < DateTime.Today;
                var isSoon = expDate != default && !isExpired && (expDate - DateTime.Today).Days <= 60;
                var expClass = isExpired ? "es-expiry-bad" : (isSoon ? "es-expiry-soon" : "es-expiry-ok");
                var expHint = isExpired ? " 已过期" : (isSoon ? " 即将到期" : string.Empty);
                __builder2.OpenElement(38, "span");
                __builder2.AddAttribute(39, "class", expClass);
                __builder2.AddContent(40, expDate == default ? "-" : expDate.ToString("yyyy-MM-dd"));
                __builder2.AddContent(41, expHint);
                __builder2.CloseElement();
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
            __builder.CloseElement();
        }

        private async Task OnInnerValueChanged(string? v)
        {
            // Stored locally so the next render passes the new Id into EntitySelect even if the
            // parent does not bind Value back.
            Value = v;
            await ValueChanged.InvokeAsync(v);
        }

        private async Task OnInnerSelected(SupplierDto? supplier)
        {
            // A null selection is dropped, so OnSelected handlers only ever receive a real
            // supplier.
            if (supplier is not null)
                await OnSelected.InvokeAsync(supplier);
        }

        private async Task<EntitySelectResult<SupplierDto>> SearchSupplierAsync(EntitySelectQuery q)
        {
            // A null keyword becomes an empty string. Page index and size come straight from
            // EntitySelect, whose PageSize is set to 10 above.
            var param = new GetSupplierParam { Keyword = q.Keyword ?? string.Empty };
            param.PagerInfo = new PagerInfo { PageIndex = q.PageIndex, PageSize = q.PageSize };
            // Task.Run keeps the synchronous data-access call off the rendering thread.
            var page = await Task.Run(() => SupplierDal.GetSupplierList(param));
            // If the DAL returns null, the result is an empty list with Total 0. TotalCount is
            // narrowed to int.
            return new EntitySelectResult<SupplierDto>
            {
                Items = page?.Values ?? new List<SupplierDto>(),
                Total = (int)(page?.TotalCount ?? 0)
            };
        }

        private async Task<SupplierDto?> ResolveSupplierAsync(string? id)
        {
            // A blank or whitespace Id returns null without querying, so an unset Value shows no
            // supplier.
            if (string.IsNullOrWhiteSpace(id)) return null;
            var param = new GetSupplierParam { SupplierId = id };
            // The Id filter is expected to match at most one row, so a one-row page is enough.
            // FirstOrDefault gives null when nothing matches or the page is null.
            param.PagerInfo = new PagerInfo { PageIndex = 1, PageSize = 1 };
            var page = await Task.Run(() => SupplierDal.GetSupplierList(param));
            return page?.Values?.FirstOrDefault();
        }
    }
}
