/*
 * Holds an ordered list of Link objects and answers two queries over it: which link is the root,
 * and the total length of all links.
 */
using ARKineMan.Kinematics.InverseKinematicsDataTypes;
using System.Collections.Generic;

namespace ARKineMan.Kinematics.InverseKinematicsSystem
{
    /// <summary>
    /// Represents a chain consisting of links.
    /// </summary>
    public class KinematicsChain
    {


        public List<Link> LinkList { get; set; }

        

        /// <summary>
        /// Creates a new instance of KinematicsChain class with no links.
        /// </summary>
        public KinematicsChain()
        {
            LinkList = new List<Link>();

        }

        public KinematicsChain(Link link)
        {
            LinkList = new List<Link>();
            LinkList.Add(link);
        }

        public KinematicsChain(List<Link> linkList)
        {
            // The list reference is stored directly, so changes made through either reference are
            // seen by both.
            LinkList = linkList;
        }

        /// <summary>
        /// Scans in order and returns the first link whose Type is Root. An empty list, or one with
        /// no root, throws RootLinkDoesntExistException.
        /// </summary>
        public Link GetRootLink()
        {
            for (int i = 0; i < LinkList.Count; i++)
            {
                if (LinkList[i].Type == LinkType.Root)
                    return LinkList[i];
            }
            throw new RootLinkDoesntExistException();
        }

        /// <summary>
        /// Sums each link's own length, so an empty chain returns 0.
        /// </summary>
        public float GetLength()
        {
            float result = 0;
            for (int i = 0; i < LinkList.Count; i++)
            {
                result += LinkList[i].GetLength();
            }
            return result;
        }
    }
}
