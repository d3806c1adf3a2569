/*
 * Declares a parameterless delegate type returning nothing, for spline callbacks.
 */
namespace Dreamteck.Splines
{
    public delegate void SplineReachHandler();
}
