/*
 * Declares an empty public class with no members or behavior.
 */
namespace ITMDWrapper
{
    public class WrapperStub
    {
    }
}
