using System.Collections.Generic;

namespace ZenroLix;

/// <summary>The mod's items, keyed by id. Adding an id again replaces the earlier spec.</summary>
internal static class Catalog
{
    private static readonly Dictionary<string, ItemSpec> Specs = new();

    public static IEnumerable<ItemSpec> All => Specs.Values;

    public static void Add(ItemSpec s) => Specs[s.Id] = s;

    public static ItemSpec Get(string id) => id != null && Specs.TryGetValue(id, out var s) ? s : null;
}
