// Stand-in for the game engine (Unity): cameras, sound, particles, meshes, materials and textures,
// kept as plain state with nothing drawn or played. Written from the game scripts' calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Camera : Behaviour {
        public float fieldOfView = 60f;

        /// <summary>
        /// The enabled cameras on active objects of the loaded scenes.
        /// </summary>
        public static Camera[] allCameras { get { return Runner.Live<Camera>().Where(c => c.enabled).ToArray(); } }
    }

    public class AudioSource : Behaviour {
        public float pitch = 1f;
        public float volume = 1f;

        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; }
    }

    public class ParticleSystem : Component {
        public struct EmitParams {
            public Vector3 position;
            public Vector3 velocity;
            public float startSize;
        }

        /// <summary>
        /// Every particle emitted so far; none die.
        /// </summary>
        public int particleCount { get; private set; }

        public void Emit(EmitParams emitParams, int count) { particleCount += count; }
        public void Play() { }
    }

    public class Mesh : Object {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];

        public Bounds bounds { get { return Bounds.FromPoints(vertices); } }
    }

    public class MeshFilter : Component {
        public Mesh mesh;
    }

    public class Shader : Object {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

        public static Shader Find(string name) {
            Shader s;
            if (!shaders.TryGetValue(name, out s)) shaders[name] = s = new Shader { name = name };
            return s;
        }
    }

    public class Texture : Object {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat { DXT1, DXT5 }

    public class Texture2D : Texture {
        byte[] data = new byte[0];
        readonly int mipCount;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) {
            this.width = width;
            this.height = height;
            format = textureFormat;
            mipCount = mipChain ? Math.ILogB(Math.Max(width, height)) + 1 : 1;
        }

        public TextureFormat format { get; private set; }

        /// <summary>
        /// Takes the blocks of every mip level, 8 bytes a 4×4 block in DXT1 and 16 in DXT5; data of
        /// any other length throws.
        /// </summary>
        public void LoadRawTextureData(byte[] data) {
            int size = 0;
            for (int i = 0; i < mipCount; i++) size += (Math.Max(1, width >> i) + 3) / 4 * ((Math.Max(1, height >> i) + 3) / 4) * (format == TextureFormat.DXT1 ? 8 : 16);
            if (data.Length != size) throw new Exception("LoadRawTextureData: " + data.Length + " bytes given, the texture needs " + size);
            this.data = (byte[])data.Clone();
        }

        public byte[] GetRawTextureData() { return data; }
        public void Apply() { }
    }

    public class Material : Object {
        public Texture mainTexture;
        public string[] shaderKeywords = new string[0];

        public Material(Shader shader) { }

        public Material(Material source) {
            mainTexture = source.mainTexture;
            shaderKeywords = source.shaderKeywords;
        }
    }

    public class Renderer : Component {
        public Material sharedMaterial;
        bool ownMaterial;

        /// <summary>
        /// This renderer's own copy of its shared material, made on first use.
        /// </summary>
        public Material material {
            get {
                if (!ownMaterial && sharedMaterial != null) {
                    sharedMaterial = new Material(sharedMaterial);
                    ownMaterial = true;
                }
                return sharedMaterial;
            }
        }
    }

    public class MeshRenderer : Renderer {
    }

    public struct Keyframe {
        public float time;
        public float value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve {
        readonly Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys.OrderBy(k => k.time).ToArray(); }

        /// <summary>
        /// Straight lines between the keys, held flat beyond the first and last.
        /// </summary>
        public float Evaluate(float time) {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++) {
                if (time <= keys[i].time) {
                    Keyframe a = keys[i - 1], b = keys[i];
                    return a.value + (b.value - a.value) * (time - a.time) / (b.time - a.time);
                }
            }
            return keys[keys.Length - 1].value;
        }
    }
}
