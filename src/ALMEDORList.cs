/// <summary>
/// The SDK's XSMList under the name the haptic adapters use for the data of xde_types vectors
/// (buttons, gains); it is an XSMList, so it can be assigned to their data.
/// </summary>
public class ALMEDORList<T> : XSMList<T>
{
    public ALMEDORList() { }

    public ALMEDORList(int n) : base(n) { }
}
