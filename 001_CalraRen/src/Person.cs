namespace CalraRen
{
    /// <summary>
    /// The ad row under the name the browsing and day pages use.
    /// </summary>
    public class Person : Models.Person
    {
    }
}
