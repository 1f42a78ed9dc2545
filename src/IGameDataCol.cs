/// <summary>
/// A game-data row, indexed by its Key.
/// </summary>
public interface IGameDataCol<T>
{
    T Key { get; }
}
