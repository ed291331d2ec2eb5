/// <summary>
/// Tells a MaterialColorSchemeSetter which scheme color its object takes.
/// </summary>
public enum ColorEntity
{
    player,
    obstacle,
    prop
}
