using System;
using System.Collections.Generic;

namespace Galdenia.BrileRa.Core
{
    /// <summary>
    /// Event data carrying the rollback operation list.
    /// </summary>
    public class CyRollbackEventArgs :EventArgs
    {
        #region Private Fields

        /// <summary>
        /// List of operation to be performed on 
        /// </summary>
        private List<string> m_operationList;

        #endregion

        #region Public Properties

        /// <summary>
        /// List to tell the operation,
        /// description and action to either add, modify or delete the file.
        /// Format of each element,
        /// {Status},{File/Folder/Registry},FilePath.(OptionalRegistryValue)
        /// {Status} - ADD/MODIFY/DELETE/
        /// Example, ADD,FILE,T:\test.txt
        ///          MODIFY,FILE,T:\test1.txt
        ///          DELETE,REGISTRY,HKLM\System\test
        ///          DELETE,REGISTRY,HKLM\System\test,testValue
        /// </summary>
        public List<string> OperationList
        {
            // Elements are comma-separated text in the format above; nothing here parses or checks
            // them.
            get { return m_operationList; }
        }

        #endregion
        #region Constructor

        /// <summary>
        /// default constructor
        /// </summary>
        /// <param name="operationList"></param>
        public CyRollbackEventArgs(List<string> operationList)
            : base()
        {
            // The caller's list is kept by reference, so later changes to it are seen through
            // OperationList.
            m_operationList = operationList;
        }

        #endregion
    }
}
