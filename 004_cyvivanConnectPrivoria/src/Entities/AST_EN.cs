namespace cyvivan.Connect.Privoria.Entities
{
    /// <summary>
    /// The attendance states with English descriptions (the columns of AST).
    /// </summary>
    public class AST_EN : AST
    {
    }
}
