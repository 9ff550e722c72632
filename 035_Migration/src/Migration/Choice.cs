/*
 * Three options whose explicit values fix their integer mapping at zero to two.
 */
namespace Migration
{
    public enum Choice
    {
        
        First = 0,
        
        Second = 1,
        
        Third = 2,
    }
}
