/*
 * Binds the ITEM_SUBMODULES table, mapping its snake_case columns by Alias, to a sub-module record
 * with a database-generated Id, its main module, optional pick limits and a fee strategy.
 */
#pragma warning disable CS1591
#pragma warning disable CS0105

using cyvivan.Connect.ServiceModel;
using ServiceStack.Model;
using ServiceStack.DataAnnotations;

namespace cyvivan.Connect.ServiceInterface;

[Alias("ITEM_SUBMODULES")]
public class SubModuleDto
    : IHasId<long>
{
    [AutoIncrement]
    public long Id { get; set; }
    [Alias("main_module_id")]
    public long MainModuleId { get; set; }
    public string Name { get; set; } = default!;
    [Alias("pick_min")]
    public int? PickMin { get; set; }
    [Alias("pick_max")]
    public int? PickMax { get; set; }
    [Alias("fee_strategy")]
    public SubModuleFeeStrategy FeeStrategy { get; set; }
}
