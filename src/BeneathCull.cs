/// <summary>
/// Marks a component that ObjectVisibility switches on and off with its Beneath module.
/// </summary>
public interface BeneathCull
{
}
