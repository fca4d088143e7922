// Stand-ins for Unity's rendering, sound, animation, UI and video components: they keep the state
// the game sets and reads, and render or play nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object { }
    public class Texture : Object { }
    public class Material : Object { }
    public class AudioClip : Object { }
    public class AnimationClip : Object
    {
        public float length = 1f;
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// Width, height and depth are ignored and no texture is made; Unity allocates one of that
        /// size.
        /// </summary>
        public RenderTexture(int _width, int _height, int _depth) { }
        public void Release() { }
    }

    public class MaterialPropertyBlock
    {
        public void SetColor(string _name, Color _value) { }
    }

    public class Renderer : Component
    {
        public Material material;
        public void GetPropertyBlock(MaterialPropertyBlock _block) { }
        public void SetPropertyBlock(MaterialPropertyBlock _block) { }
    }
    public class MeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class ParticleSystem : Component
    {
        public void Play() { }
    }

    public struct AnimatorStateInfo
    {
        internal string state;
        public bool IsName(string _name) => state == _name;
    }

    public class Animator : Behaviour
    {
        string state = "";
        public readonly List<string> triggers = new List<string>();
        public void Play(string _stateName) { state = _stateName; }
        /// <summary>
        /// The layer is ignored and the state is whatever Play last set, with no transition; Unity
        /// reports the given layer's current state.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int _layer) => new AnimatorStateInfo { state = state };
        public void SetTrigger(string _name) { triggers.Add(_name); }
    }

    public class AudioListener : Behaviour { }

    public class AudioSource : Behaviour
    {
        public float volume = 1f;
        public AudioClip clip;
        public bool isPlaying { get; private set; }
        /// <summary>The clip of the last one-shot, for the host to read.</summary>
        public AudioClip lastOneShot { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop; in Unity it turns false when a non-looping clip ends.
        /// </summary>
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void PlayOneShot(AudioClip _clip) { lastOneShot = _clip; }
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        public float aspect => (float)Screen.width / Screen.height;
    }

    public class Canvas : Behaviour { }

    public static class RectTransformUtility
    {
        /// <summary>
        /// Screen-space overlay: world x and y are screen points.
        /// </summary>
        public static Vector2 WorldToScreenPoint(Camera _cam, Vector3 _worldPoint) => new Vector2(_worldPoint.x, _worldPoint.y);
        /// <summary>
        /// Always returns true and ignores the camera; Unity returns false when the point does not
        /// hit the rectangle's plane.
        /// </summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform _rect, Vector2 _screenPoint, Camera _cam, out Vector2 _localPoint)
        {
            Vector3 local = _rect.InverseTransformPoint(new Vector3(_screenPoint.x, _screenPoint.y, _rect.position.z));
            _localPoint = new Vector2(local.x, local.y);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
    }
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }
    public class RawImage : MonoBehaviour
    {
        public Texture texture;
    }
    public class Button : MonoBehaviour
    {
        public bool interactable = true;
    }
    public class Toggle : MonoBehaviour
    {
        public bool isOn = true;
    }
    public class InputField : MonoBehaviour
    {
        public string text = "";
    }
    public class CanvasScaler : MonoBehaviour
    {
        public float matchWidthOrHeight;
    }
    public class GraphicRaycaster : Behaviour { }
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform _layoutRoot) { }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData _eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData _eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData _eventData); }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public void Prepare() { }
    }
}

// Namespaces the game's files only name in `using`; each needs a type to exist.
namespace UnityEngine.SceneManagement { public static class SceneManager { } }
namespace UnityEngine.Networking { public static class UnityWebRequest { } }
namespace UnityEngine.Events { public delegate void UnityAction(); }
namespace TMPro { public class TextMeshProUGUI : UnityEngine.MonoBehaviour { } }
