/// <summary>
/// Lets a coroutine hand back a result: the caller passes one in and reads value once the
/// coroutine has finished.
/// </summary>
public class CoroutineOutParam<T>
{
	public T value;
}
