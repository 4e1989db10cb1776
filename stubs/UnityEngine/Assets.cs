// Stand-in for the engine's (UnityEngine's) renderers, materials, shaders, textures, sprites,
// sounds, lights and cameras. Nothing is drawn or heard: each keeps what is set on it, a texture
// its raw bytes, a clip its samples and a source what it plays, for the host to look at.
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 = 4, RGBAFloat = 20 }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum LightType { Spot, Directional, Point }
    public enum AudioRolloffMode { Logarithmic, Linear }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        /// <summary>
        /// In the engine, reading material gives this renderer its own copy of the shared material.
        /// Here both names reach the same object, so a change through either shows on every
        /// renderer that shares it.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
    }

    public class MeshRenderer : Renderer { }

    public class Shader : Object
    {
        /// <summary>
        /// Never null here, whatever the name, while the engine returns null for a shader it cannot
        /// find.
        /// </summary>
        public static Shader Find(string name) => new() { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> _props = new();
        private readonly HashSet<string> _keywords = new();
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public int renderQueue { get; set; } = 2000;
        /// <summary>The stand-in shader has every property.</summary>
        public bool HasProperty(string name) => true;
        public void SetColor(string name, Color value) => _props[name] = value;
        public void SetTexture(string name, Texture value) => _props[name] = value;
        public void SetFloat(string name, float value) => _props[name] = value;
        public void SetInt(string name, int value) => _props[name] = value;
        public void SetOverrideTag(string tag, string value) => _props["tag:" + tag] = value;
        public void EnableKeyword(string keyword) => _keywords.Add(keyword);
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private byte[] _data;
        private bool _readable = true;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            _data = new byte[width * height * (textureFormat == TextureFormat.RGBAFloat ? 16 : 4)];
        }

        public static Texture2D whiteTexture { get; } = White();
        private static Texture2D White()
        {
            var t = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "white" };
            Array.Fill(t._data, (byte)255);
            return t;
        }

        public TextureFormat format { get; }
        public bool isReadable => _readable;

        public void LoadRawTextureData(Il2CppStructArray<byte> data)
        {
            if (!_readable) throw new InvalidOperationException($"Texture '{name}' is not readable.");
            if (data.Length < _data.Length) throw new ArgumentException("Not enough data for the texture.");
            _data = data.ToArray().Take(_data.Length).ToArray();
        }

        public Il2CppStructArray<byte> GetRawTextureData()
        {
            if (!_readable) throw new InvalidOperationException($"Texture '{name}' is not readable.");
            return new Il2CppStructArray<byte>((byte[])_data.Clone());
        }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            if (makeNoLongerReadable) _readable = false;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot is not kept here, while the engine's sprite records it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture, rect = rect };
    }

    public class AudioClip : Object
    {
        public float[] Samples { get; private set; }
        public int frequency { get; private set; }
        public int samples => Samples.Length;
        public float length => samples / (float)frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new() { name = name, Samples = new float[lengthSamples * channels], frequency = frequency };

        public bool SetData(Il2CppStructArray<float> data, int offsetSamples)
        {
            var src = data.ToArray();
            if (offsetSamples + src.Length > Samples.Length) return false;
            Array.Copy(src, 0, Samples, offsetSamples, src.Length);
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public float spatialBlend { get; set; }
        public bool playOnAwake { get; set; } = true;
        public AudioRolloffMode rolloffMode { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public bool isPlaying { get; private set; }
        /// <summary>Every clip started on this source, with its volume, in order.</summary>
        public List<(AudioClip clip, float volume)> Played { get; } = new();

        /// <summary>
        /// isPlaying is never set back to false here, while in the engine it turns false when a
        /// clip that does not loop ends.
        /// </summary>
        public void Play() { isPlaying = true; Played.Add((clip, volume)); }
        public void PlayOneShot(AudioClip c, float volumeScale) => Played.Add((c, volumeScale));
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
        public float intensity { get; set; } = 1f;
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Any enabled camera counts here, while the engine takes only an enabled camera tagged
        /// MainCamera.
        /// </summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
    public enum BlendMode { Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10 }
}
