/*
 * Builds one disk path's view from a PowerShell object, reading each property by name and deriving
 * the port, bus, target and LUN numbers from the DSM id. The constructor leaves the initiator name
 * and address unset. UpdateInitiatorNameAndAddress fills them later, either from values the caller
 * passes by ref or, when both are null, from an HBA lookup whose results it writes back to those
 * ref arguments so that later paths can reuse them. The string setters ignore null, so a value
 * once set cannot be cleared through them.
 */
using System;
using System.Linq;
using Microsoft.ManagementConsole;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security.Principal;
using System.Text;

namespace RalteNor
{
    public class DataOntapDSMPath
    {
        /// <Summary> The disk id </Summary>
        private string diskId;

        /// <Summary> The path id </Summary>
        private string pathId;

        /// <Summary> State of the operational </Summary>
        private string operationalState;

        /// <Summary> State of the admin </Summary>
        private string adminState;

        /// <Summary> The path weight </Summary>
        private uint pathWeight;

        /// <Summary> A flag, if the path is preferred </Summary>
        private bool preferred;

        /// <Summary> Name of the initiator </Summary>
        private string initiatorName;

        /// <Summary> The initiator address </Summary>
        private string initiatorAddress;

        /// <Summary> The target adapter </Summary>
        private string targetAdapter;

        /// <Summary> Identifier for the target group </Summary>
        private string targetGroupId;

        /// <Summary> Identifier for the target port </Summary>
        private string targetPortId;

        /// <Summary> Identifier for the DSM </Summary>
        private string dsmId;

        /// <Summary> The protocol </Summary>
        private string protocol;

        /// <Summary> The pbtl </Summary>
        public PathPortBusTargetLun PBTL;

        /// <Summary> The pbt </Summary>
        public PathPortBusTarget PBT;

        /// <Summary>  Constructor to initialize the path members </Summary>
        public DataOntapDSMPath(PSObject sanPath, string disk)
        {


            this.diskId = disk;

            this.pathId = DataOntapDSMUtils.GetPropertyValue<string>(sanPath, "PathId");
            this.operationalState = DataOntapDSMUtils.GetPropertyValue<string>(sanPath, "OperationalState");
            this.adminState = DataOntapDSMUtils.GetPropertyValue<string>(sanPath, "AdminState");
            this.pathWeight = DataOntapDSMUtils.GetPropertyValue<UInt32>(sanPath, "Weight");
            // Preferred is read straight from the Members collection and converted with
            // Convert.ToBoolean, so either a boolean or the text "True"/"False" converts.
            this.preferred = Convert.ToBoolean((sanPath.Members["Preferred"].Value));
            /////// Initiator will be updated later
            this.targetAdapter = DataOntapDSMUtils.GetPropertyValue<string>(sanPath, "TargetAdapter");
            this.targetGroupId = DataOntapDSMUtils.GetPropertyValue<string>(sanPath, "TargetGroupId");
            this.targetPortId = DataOntapDSMUtils.GetPropertyValue<string>(sanPath, "TargetPortId");
            this.dsmId = DataOntapDSMUtils.GetPropertyValue<string>(sanPath, "DsmId");
            this.protocol = DataOntapDSMUtils.GetPropertyValue<string>(sanPath, "Protocol");

            // PBT is the PBTL without its LUN; when the DSM id yields no PBTL, both stay null, and
            // an HBA lookup in UpdateInitiatorNameAndAddress then throws on this.PBTL, which its
            // catch logs.
            this.PBTL = DataOntapDSMUtils.GetPBTLFromDsmId(dsmId);
            if (this.PBTL != null)
            {
                this.PBT = new PathPortBusTarget(this.PBTL.Port, this.PBTL.Bus, this.PBTL.Target);
            }
            else
            {
                this.PBT = null;
            }
        }
        /// <summary>
        /// Each string setter ignores null and keeps the previous value.
        /// </summary>
        public string DiskId { get { return this.diskId; } set { if (value != null) this.diskId = value; } }
        public string PathId { get { return this.pathId; } set { if (value != null) this.pathId = value; } }
        public string OperationalState { get { return this.operationalState; } set { if (value != null) this.operationalState = value; } }
        public string AdminState { get { return this.adminState; } set { if (value != null) this.adminState = value; } }
        /// <summary>
        /// The uint check is always true, so this setter takes any value.
        /// </summary>
        public uint PathWeight { get { return this.pathWeight; } set { if (value >= 0) this.pathWeight = value; } }
        public bool Preferred { get { return this.preferred; } set { this.preferred = value; } }
        public string InitiatorName { get { return this.initiatorName; } set { if (value != null) this.initiatorName = value; } }
        public string InitiatorAddress { get { return this.initiatorAddress; } set { if (value != null) this.initiatorAddress = value; } }
        public string TargetAdapter { get { return this.targetAdapter; } set { if (value != null) this.targetAdapter = value; } }
        public string TargetGroupId { get { return this.targetGroupId; } set { if (value != null) this.targetGroupId = value; } }
        public string TargetPortId { get { return this.targetPortId; } set { if (value != null) this.targetPortId = value; } }
        public string DsmId { get { return this.dsmId; } set { if (value != null) this.dsmId = value; } }
        public string Protocol { get { return this.protocol; } set { if (value != null) this.protocol = value; } }

        /// <Summary> Updates the initiator name and address </Summary>
        public void UpdateInitiatorNameAndAddress(ref string name, ref string address)
        {
            //// This function tries to look up the hostinfo to create a hbaname
            bool isAllZero = true;

            // The HBA calls write their results into these two builders.
            StringBuilder sbwwn = new StringBuilder(256);
            StringBuilder sbIqn = new StringBuilder(256);

            try
            {
                //// Update init name and address if they are null
                if (address == null && name == null)
                {
                    // For example, a protocol string that contains neither FC nor iSCSI matches no
                    // branch, so both builders keep "Unknown"; that text is not all zeros, so both
                    // initiator fields become "Unknown" and are handed back to the caller.
                    sbwwn.Insert(0, "Unknown");
                    sbIqn.Insert(0, "Unknown");

                    // Matching is by substring with two casings each, so "FC" and "fc" match but
                    // "Fc" does not; a null protocol throws here and ends in the catch.
                    if (protocol.Contains("FC") || protocol.Contains("fc"))
                    {
                        HostInfo.HBAAPIWrapper.GetFcpAdapterInfo(this.PBTL.Port, this.PBTL.Target, this.PBTL.Bus, sbwwn, sbIqn);
                    }
                    else if (protocol.Contains("iscsi") || protocol.Contains("iSCSI"))
                    {
                        HostInfo.HBAAPIWrapper.GetIscsiAdapterInfo(this.PBTL.Port, this.PBTL.Target, this.PBTL.Bus, sbwwn, sbIqn);
                    }

                    // An empty builder leaves initiatorAddress as it was, which is null when only
                    // the constructor has run.
                    if (sbwwn.Length > 0)
                    {
                        // Every character is checked, so "0001" is kept and only all zeros are
                        // discarded.
                        for (int i = 0; i < sbwwn.Length; i++)
                        {
                            if (sbwwn[i] != '0')
                                isAllZero = false;
                        }

                        if (!isAllZero)
                        {
                            this.initiatorAddress = sbwwn.ToString();
                        }
                        else
                        {
                            DataOntapDSMUtils.logUtility.WriteLine("INFO: UpdateInitiatorNameAndAddress, wwn contained all 0s");
                        }
                    }

                    if (sbIqn.Length > 0)
                    {
                        // The reset is needed because the address loop above may have left the
                        // flag false, which would let an all-zero name through.
                        isAllZero = true;
                        for (int i = 0; i < sbIqn.Length; i++)
                        {
                            if (sbIqn[i] != '0')
                                isAllZero = false;
                        }

                        if (!isAllZero)
                        {
                            this.initiatorName = sbIqn.ToString();
                        }
                        else
                        {
                            DataOntapDSMUtils.logUtility.WriteLine("INFO: UpdateInitiatorNameAndAddress, hbaName contained all 0s");
                        }
                    }


                    // Values go back through the ref arguments only when both are known; otherwise
                    // the caller's variables stay null, and the next path repeats the lookup.
                    if (this.initiatorAddress != null && this.initiatorName != null)
                    {
                        // new string copies the characters, so the caller gets its own string
                        // instances.
                        address = new string(this.initiatorAddress.ToCharArray());
                        name = new string(this.initiatorName.ToCharArray());
                    }
                }
                else
                {
                    // This branch runs when either ref argument is non-null; if the other one is
                    // null, its ToString throws, and the catch logs it, leaving the fields set
                    // only as far as the copy got.
                    this.initiatorAddress = address.ToString();
                    this.initiatorName = name.ToString();
                }
            }
            catch (Exception exp)
            {
                DataOntapDSMUtils.logUtility.WriteLine("GetFcpAdapterInfo caught an exception" + exp.ToString() + ":" + exp.Message);
                DataOntapDSMUtils.logUtility.WriteLine(exp.StackTrace.ToString());
            }
        }

    }
}
