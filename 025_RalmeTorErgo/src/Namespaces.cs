// Types of the server's ergonomics client (xde.ergo) that the posture cotation files name in their
// using aliases but take nothing from; nothing of them is called.
namespace xde.ergo
{
    public class posture { }
    public class cotation_object { }
    public class cotation_objects { }
}

namespace xde.ergo.evt
{
    public class cotation_hands_event_handler { }
}
