using UnityEngine;
using ZenroLix;
using Object = UnityEngine.Object;

namespace ThrowablesMod;

/// <summary>
/// The throwables' small models and Stan's crate, built from primitives with plain materials.
/// Every part's collider is removed, so a thrown model never blocks Flight's casts and the crate
/// has only the colliders StanCrate adds.
/// </summary>
internal static class ThrowModels
{
    public static GameObject Smoke()
    {
        var root = new GameObject("TW_SmokeGrenade");
        // An olive can with a grey cap and the lever down its side.
        Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0f, 0f), new Vector3(0.06f, 0.055f, 0.06f), new Color(0.25f, 0.30f, 0.15f));
        Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0.062f, 0f), new Vector3(0.035f, 0.008f, 0.035f), new Color(0.5f, 0.5f, 0.5f));
        Part(root, PrimitiveType.Cube, new Vector3(0.032f, 0.03f, 0f), new Vector3(0.012f, 0.07f, 0.01f), new Color(0.5f, 0.5f, 0.5f));
        return root;
    }

    public static GameObject Flash()
    {
        var root = new GameObject("TW_Flashbang");
        // A dark can with a bright band, so it reads apart from the smoke grenade.
        Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0f, 0f), new Vector3(0.05f, 0.06f, 0.05f), new Color(0.15f, 0.15f, 0.17f));
        Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0.02f, 0f), new Vector3(0.052f, 0.006f, 0.052f), new Color(0.9f, 0.8f, 0.2f));
        Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0.066f, 0f), new Vector3(0.03f, 0.008f, 0.03f), new Color(0.5f, 0.5f, 0.5f));
        Part(root, PrimitiveType.Cube, new Vector3(0.027f, 0.03f, 0f), new Vector3(0.012f, 0.07f, 0.01f), new Color(0.5f, 0.5f, 0.5f));
        return root;
    }

    public static GameObject Molotov()
    {
        var root = new GameObject("TW_Molotov");
        // A brown bottle, its neck and a rag stuffed in the top.
        Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0f, 0f), new Vector3(0.07f, 0.08f, 0.07f), new Color(0.30f, 0.20f, 0.10f));
        Part(root, PrimitiveType.Cylinder, new Vector3(0f, 0.11f, 0f), new Vector3(0.026f, 0.035f, 0.026f), new Color(0.30f, 0.20f, 0.10f));
        Part(root, PrimitiveType.Cube, new Vector3(0f, 0.165f, 0f), new Vector3(0.03f, 0.05f, 0.03f), new Color(0.85f, 0.8f, 0.7f));
        return root;
    }

    /// <summary>A fresh model for a catalog item's id, built by its spec's BuildModel; null for any other id.</summary>
    public static GameObject Copy(string id) => Catalog.Get(id)?.BuildModel?.Invoke();

    /// <summary>
    /// The crate as StanCrate's colliders outline it: a 0.95 x 0.7 x 0.6 m box on its origin and a
    /// small tag standing on top. The front, with a red stripe, faces -forward.
    /// </summary>
    public static GameObject Crate()
    {
        var root = new GameObject("TW_Crate");
        var wood = new Color(0.45f, 0.33f, 0.2f);
        var red = new Color(0.85f, 0.2f, 0.12f);
        Part(root, PrimitiveType.Cube, new Vector3(0f, 0.35f, 0f), new Vector3(0.95f, 0.7f, 0.6f), wood);
        Part(root, PrimitiveType.Cube, new Vector3(0f, 0.69f, 0f), new Vector3(0.97f, 0.03f, 0.62f), wood * 0.7f);
        Part(root, PrimitiveType.Cube, new Vector3(0f, 0.4f, -0.305f), new Vector3(0.8f, 0.12f, 0.01f), red);
        Part(root, PrimitiveType.Cube, new Vector3(0.37f, 0.775f, 0.2f), new Vector3(0.03f, 0.15f, 0.03f), wood * 0.7f);
        Part(root, PrimitiveType.Cube, new Vector3(0.37f, 1f, 0.2f), new Vector3(0.45f, 0.3f, 0.06f), red);
        return root;
    }

    private static void Part(GameObject root, PrimitiveType type, Vector3 at, Vector3 scale, Color c)
    {
        var go = GameObject.CreatePrimitive(type);
        Object.Destroy(go.GetComponent<Collider>());
        go.transform.SetParent(root.transform, false);
        go.transform.localPosition = at;
        go.transform.localScale = scale;
        var sh = Shader.Find("Universal Render Pipeline/Lit") ?? Shader.Find("Standard");
        c.a = 1f;
        go.GetComponent<Renderer>().sharedMaterial = new Material(sh) { color = c };
    }
}
