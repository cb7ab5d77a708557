// Stand-ins for namespaces the scripts import without using any type from them (DestroyIt, Fungus, GameDataEditor, UI, UnityEngine.Video, DG.Tweening.Plugins.Options).
namespace DestroyIt { internal static class DestroyItNamespace { } }
namespace Fungus { internal static class FungusNamespace { } }
namespace GameDataEditor { internal static class GameDataEditorNamespace { } }
namespace UI { internal static class UINamespace { } }
namespace UnityEngine.Video { internal static class VideoNamespace { } }
namespace DG.Tweening.Plugins.Options { internal static class PluginsOptionsNamespace { } }
