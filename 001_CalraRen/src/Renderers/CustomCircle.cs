namespace CalraRen
{
    /// <summary>
    /// The search map's circle; the same centre and radius as the other maps' circle.
    /// </summary>
    public class CustomCircle : CustomCircleStatic
    {
    }
}
