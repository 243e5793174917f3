/*
 * Callback type that carries a single object of any type to its handler.
 */
namespace LanleLio.Droid
{
    public delegate void GoToNextStageDelegate(object passedInObject);
}
