// Stand-ins for namespaces the scripts import without using any type from them (DestroyIt, Fungus, GameDataEditor, UI).
namespace DestroyIt { internal static class DestroyItNamespace { } }
namespace Fungus { internal static class FungusNamespace { } }
namespace GameDataEditor { internal static class GameDataEditorNamespace { } }
namespace UI { internal static class UINamespace { } }
