/*
 * An app test attached to one VM through vm_id, with its own command, priority and timeout, and a
 * parameter list that starts empty. app_test_id is a Guid, the same type as AppTestDto.id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace zenmerio.rdr.domain.models
{
    /// <summary>
    /// An app test run on a recovered VM
    /// </summary>
    public class vm_test
    {
        #region Properties

        public int id { get; set; }

        public Guid app_test_id { get; set; }

        public string command { get; set; }

        public string name { get; set; }

        public int priority { get; set; }

        public int timeout_m { get; set; }

        public int vm_id { get; set; }

        [ForeignKey("vm_id")]
        public vm vm { get; set; }

        public List<vm_test_param> vm_test_params { get; set; } = new List<vm_test_param>();

        #endregion
    }
}
