/*
 * Has no members, so only its presence or absence carries meaning.
 */
namespace WindowsFormsApplication1.Beans
{
    public class FolderFacet
    {
    }
}
