/*
 * Caches one material per shader and keyword string, created lazily through a single shared
 * instance so repeated requests reuse the same material.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BelroRa.Water.Internal
{
	public class UtilityShaderVariants
	{
		private readonly Dictionary<int, Material> materials;
        private static UtilityShaderVariants instance;

		private UtilityShaderVariants()
		{
			materials = new Dictionary<int, Material>();
		}

        public static UtilityShaderVariants Instance
        {
            get { return instance ?? (instance = new UtilityShaderVariants()); }
        }

		public Material GetVariant(Shader shader, string keywords)
		{
			Material material;

			// The key mixes the shader's instance ID with the keyword string's hash.
			int shaderHash = shader.GetInstanceID() ^ keywords.GetHashCode();

			if(!materials.TryGetValue(shaderHash, out material))
			{
				// DontSave keeps the cached material out of saved scenes.
				material = new Material(shader)
					{
						hideFlags = HideFlags.DontSave,
						shaderKeywords = keywords.Split(' ')
					};

				materials[shaderHash] = material;
			}

			return material;
		}
	}
}
