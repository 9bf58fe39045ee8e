namespace Utils
{
    public static partial class GemeinsameMethoden
    {
    }
}
