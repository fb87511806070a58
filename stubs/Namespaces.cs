// Stands in for namespaces src only imports; a namespace with no type is not seen across assemblies, so each holds a placeholder.
namespace MoreMountains.Feedbacks { internal class Placeholder { } }
namespace DigitalRuby.PyroParticles { internal class Placeholder { } }
namespace UnityEngine.Serialization { internal class Placeholder { } }
namespace UnityEngine.PlayerLoop { internal class Placeholder { } }
namespace UnityEngine.SocialPlatforms { internal class Placeholder { } }
namespace UnityEngine.Experimental.Rendering { internal class Placeholder { } }
