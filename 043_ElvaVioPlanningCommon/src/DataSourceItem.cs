/*
 * A list entry that pairs an integer value and display text with the credential exchanger for that
 * data source and a flag saying whether it is a planning source.
 */
using System;

using ElvaVio.Connection;

namespace ElvaVio.Planning.Common
{
    public class DataSourceItem : ListItem<int, string>
    {
        public ICredentialExchanger CredentialExchanger 
        { 
            get; private set;
        }

        public bool IsPlanning 
        { 
            get; private set;
        }

        public DataSourceItem(int value, string display, ICredentialExchanger credentialExchanger, bool isPlanning)
            :base(value, display)
        {
            // Rejecting null here means CredentialExchanger is never null on an item built by this
            // constructor.
            if (credentialExchanger == null)
                throw new ArgumentNullException("credentialExchanger");

            this.CredentialExchanger = credentialExchanger;
            IsPlanning = isPlanning;
        }
    }
}
