/*
 * Serializable named list of stencil books. Only the named constructor creates the empty list; the
 * parameterless one leaves both fields null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Drawio.Stencils
{
    [DataContract]
    public class Library
    {
        public Library() { }

        public Library(string name)
        {
            this.name = name;
            books = new List<Book>();
        }

        [DataMember]
        public string name;

        [DataMember]
        public List<Book> books;
    }
}
