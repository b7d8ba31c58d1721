/*
 * Holds one data-contract member, the connection point of a jump association.
 */
using IxmeDex.Core;
using IxmeDex.DbAccess;
using System.Runtime.Serialization;

namespace IxmeDex.DOM
{
    public class JmpAssociation
    {
        [DataMember]
        public ConnectionPoint ConnectionPoint { get; set; }
    }
}
