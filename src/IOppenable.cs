/// <summary>
/// Something a cover opens and closes (see CoverAnimator).
/// </summary>
public interface IOppenable
{
    void SetOpen(bool open);
}
