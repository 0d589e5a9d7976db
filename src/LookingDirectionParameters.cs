/// <summary>
/// Serializable settings holder with one flag, followExternalReference, on by default.
/// </summary>
[System.Serializable]
public class LookingDirectionParameters
{
    public bool followExternalReference = true;
}
