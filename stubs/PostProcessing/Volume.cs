// Stand-in for Unity's Post-processing v2 (UnityEngine.Rendering.PostProcessing): volumes, profiles, the manager and the per-frame render.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public PostProcessEffectSettings AddSettings(PostProcessEffectSettings effect)
        {
            if (settings.Any(s => s.GetType() == effect.GetType()))
                throw new InvalidOperationException("An effect of this type already exists in the profile");
            settings.Add(effect);
            return effect;
        }

        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            return settings.OfType<T>().FirstOrDefault();
        }
    }

    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;
        public bool isGlobal;
        public float weight = 1f;
        public float priority;

        PostProcessProfile m_Profile;

        // Stand-in only: the renderer made for each setting of the profile (its LastContext holds the last render).
        public Dictionary<PostProcessEffectSettings, PostProcessEffectRenderer> Renderers { get; } = new Dictionary<PostProcessEffectSettings, PostProcessEffectRenderer>();

        // Unlike Unity, a set sharedProfile is not copied: the stand-in has no assets to protect.
        public PostProcessProfile profile
        {
            get
            {
                if (m_Profile == null && sharedProfile == null)
                    m_Profile = ScriptableObject.CreateInstance<PostProcessProfile>();
                return m_Profile ?? sharedProfile;
            }
        }

        /// <summary>
        /// Unity renders volumes through a PostProcessLayer on the camera and blends them by layer,
        /// priority and weight, but here each volume renders its own active settings against
        /// Camera.main every LateUpdate, ignoring layer, priority and isGlobal, and using weight
        /// only to skip the volume when it is zero or below.
        /// </summary>
        void LateUpdate()
        {
            var cam = Camera.main;
            var p = m_Profile ?? sharedProfile;
            if (cam == null || p == null || weight <= 0f)
                return;
            var sheets = PostProcessManager.instance.sheets;
            foreach (var s in p.settings.Where(x => x != null && x.active && AttrOf(x) != null).OrderBy(x => AttrOf(x).eventType).ToList())
            {
                var ctx = new PostProcessRenderContext
                {
                    camera = cam,
                    width = cam.pixelWidth,
                    height = cam.pixelHeight,
                    screenWidth = cam.pixelWidth,
                    screenHeight = cam.pixelHeight,
                    source = BuiltinRenderTextureType.CameraTarget,
                    destination = Shader.PropertyToID("_PostProcessDestination"),
                    propertySheets = sheets,
                    command = new CommandBuffer()
                };
                if (!s.IsEnabledAndSupported(ctx))
                    continue;
                if (!Renderers.TryGetValue(s, out var r))
                {
                    r = (PostProcessEffectRenderer)Activator.CreateInstance(AttrOf(s).renderer);
                    r.SetSettings(s);
                    r.Init();
                    Renderers[s] = r;
                }
                r.SetSettings(s);
                r.LastContext = ctx;
                r.Render(ctx);
            }
        }

        static PostProcessAttribute AttrOf(PostProcessEffectSettings s)
        {
            return (PostProcessAttribute)Attribute.GetCustomAttribute(s.GetType(), typeof(PostProcessAttribute));
        }

        void OnDestroy()
        {
            foreach (var r in Renderers.Values)
                r.Release();
            Renderers.Clear();
        }
    }

    public sealed class PostProcessManager
    {
        static PostProcessManager s_Instance;

        public static PostProcessManager instance => s_Instance ?? (s_Instance = new PostProcessManager());

        internal readonly PropertySheetFactory sheets = new PropertySheetFactory();

        public PostProcessVolume QuickVolume(int layer, float priority, params PostProcessEffectSettings[] settings)
        {
            var go = new GameObject("Quick Volume") { layer = layer, hideFlags = HideFlags.HideAndDontSave };
            var volume = go.AddComponent<PostProcessVolume>();
            volume.priority = priority;
            volume.isGlobal = true;
            var profile = volume.profile;
            foreach (var s in settings)
                profile.AddSettings(s);
            return volume;
        }

        internal static void HostReset()
        {
            s_Instance = null;
        }
    }
}
