/*
 * Wraps one Publication under the property name publication.
 */
namespace WindowsFormsApplication1.Beans
{
    public class PublicationBean
    {
        public Publication publication { get; set; }
    }
}
