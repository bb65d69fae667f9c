namespace Friends.Bubble
{
    /**
    A component of an object handed out by a GameObjectPool; it is told the pool it came from.
    */
    public interface IPooledObject
    {
        GameObjectPool GameObjectPool { get; set; }
    }
}
