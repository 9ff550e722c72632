/*
 * Inbound pre-check request asking for a set of applications to be closed; Command and MessageID
 * are constants, the list is settable, and ToString joins it with the fields inherited from
 * MessageBase into one log line.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using App.Markers;

namespace MimeLio.PreCheck.In
{
    [ExcludeFromCodeCoverage]
    public class CloseApplications : MessageBase
    {
        public override String         Command             => "CloseApplications";
        public override String         MessageID              => "PreCheck";
        public          List<String>   Applications        { get; set; }

       public override String ToString()
       {
           StringBuilder builder = new StringBuilder();
           string        applications;

           // A null list and an empty list both render as nothing after "Applications:", while a
           // list holding a and b becomes a,b with no spaces.
           if (Applications == null)
           {
               applications = String.Empty;
           }
           else
           {
               applications = String.Join(",", Applications);
           }

           builder.Append($"Command: {Command}, ");
           // MessageID is fixed per type, so it always reads "PreCheck".
           builder.Append($"MessageID: {MessageID}, ");
           builder.Append($"Applications: {applications??"null"}, ");
           builder.Append($"Component: {Component}, ");
           builder.Append($"NewPC: {NewPC}, ");
           builder.Append($"JobID: {JobID}");
            
           return builder.ToString();            
       }
    }
}
