/*
 * Declares three exception types for the kinematics code; each derives directly from Exception and
 * has only a parameterless constructor, so none carries its own message.
 */
using System;

namespace ARKineMan.Kinematics
{
    class KinematicsExceptions : Exception
    {
        #region Public  Region
        public KinematicsExceptions()
        { }
        #endregion
    }

    class RootLinkDoesntExistException : Exception
    {
        #region Public  Region
        public RootLinkDoesntExistException()
        { }
        #endregion
    }

    class NoDataInKinematicChainException : Exception
    {
        #region Public  Region
        public NoDataInKinematicChainException()
        { }
        #endregion
    }
}
