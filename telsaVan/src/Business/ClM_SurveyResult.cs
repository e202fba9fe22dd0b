/*
 * Reads the stored answers for one survey from the database and turns them into per-question
 * statistics, per-respondent answer lists or a semicolon-separated file. SurveyAnswersList is the
 * only database read. GenerateStatistics parses the survey definition XML next to the answers
 * joined by GenerateAnswersXML, and sends each question element by its tag name to NumericResult,
 * BoolResult or TextResult. GetAnswers parses each stored answer on its own, and ExportCSV writes
 * its output to disk. Every call to GenerateStatistics or GetAnswers runs the stored procedure
 * again; nothing is cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Data;
using System.Data.SqlClient;

using telsaVan.Utilities;
using telsaVan.Entity;
using System.Xml.Linq;
using System.IO;

namespace telsaVan.Business {

    /// <summary>
    /// All members are static, so the class keeps no state between calls.
    /// </summary>
    class ClM_SurveyResult : Cl_Common {

        #region resultfunctions

        /// <summary>
        /// Runs sp_mob_AnswersList for one survey id and maps each row to a ClE_SurveyResult. An
        /// empty result set gives an empty list, not null.
        /// </summary>
        internal static List<ClE_SurveyResult> SurveyAnswersList(int vrpSurveyId){
            try {
                List<ClE_SurveyResult> vrlSurveyAnswersList = new List<ClE_SurveyResult>();

                using (SqlConnection olcConnection = new SqlConnection(GetConnectionString())) {
                    olcConnection.Open();

                    using (SqlCommand olcCommand = new SqlCommand("sp_mob_AnswersList")) {
                        olcCommand.CommandType = CommandType.StoredProcedure;
                        olcCommand.Connection = olcConnection;

                        SqlParameter sp_sv_id = new SqlParameter("@sv_id",SqlDbType.Int) {
                            Value = vrpSurveyId
                        };

                        olcCommand.Parameters.Add(sp_sv_id);

                        // The using blocks close the reader, command and connection in reverse
                        // order, even when mapping a row throws.
                        using (SqlDataReader dr = olcCommand.ExecuteReader()) {
                            while (dr.Read()){
                                ClE_SurveyResult vrlColEntity = new ClE_SurveyResult();

                                // Each column is checked for DBNull first because Convert.ToInt32
                                // and the other Convert calls throw on DBNull. A null column
                                // leaves that property at its default.
                                if (dr["sa_sv_id"] != DBNull.Value){
                                    vrlColEntity.SurveyId = Convert.ToInt32(dr["sa_sv_id"]);

                                }

                                if (dr["sa_cu_id"] != DBNull.Value){
                                    vrlColEntity.CustomerId = Convert.ToInt32(dr["sa_cu_id"]);

                                }

                                if (dr["sa_us_id"] != DBNull.Value){
                                    vrlColEntity.UserId = Convert.ToInt32(dr["sa_us_id"]);

                                }

                                if (dr["sa_de_id"] != DBNull.Value){
                                    vrlColEntity.DeviceId = Convert.ToInt32(dr["sa_de_id"]);

                                }

                                // Answer holds the row's raw answer XML, which GenerateAnswersXML
                                // concatenates and GetAnswers parses.
                                if (dr["sa_answer"] != DBNull.Value){
                                    vrlColEntity.Answer = Convert.ToString(dr["sa_answer"]);

                                }

                                // This date is copied onto every item that GetAnswers builds from
                                // this row.
                                if (dr["sa_realisationdate"] != DBNull.Value){
                                    vrlColEntity.Realisation = Convert.ToDateTime(dr["sa_realisationdate"]);

                                }

                                if (dr["sa_note"] != DBNull.Value){
                                    vrlColEntity.Note = Convert.ToString(dr["sa_note"]);

                                }
                                vrlSurveyAnswersList.Add(vrlColEntity);
                            }
                        }
                    }
                }
                return vrlSurveyAnswersList;
            } catch {
                throw;
            }
        }

        /// <summary>
        /// Anket sonuçları birleştirilerek tek bir xml oluşturulur
        /// </summary>
        internal static string GenerateAnswersXML(int vrpSurveyId) {
            // The outer element gives XDocument.Parse in GenerateStatistics a single root. With
            // fragments "<q1 value=\"o1\"/>" and "<q1 value=\"o2\"/>" the result is "<answers><q1
            // value=\"o1\"/><q1 value=\"o2\"/></answers>". With no rows it is
            // "<answers></answers>", which parses to an empty root.
            string vrlXML = "<answers>";
            foreach (ClE_SurveyResult vrlItem in SurveyAnswersList(vrpSurveyId)) {
                // A null Answer adds nothing, because + treats null as an empty string.
                vrlXML += vrlItem.Answer;
            }
            vrlXML += "</answers>";
            return vrlXML;
        }

        internal static ClE_QuestionStat TextResult(ClE_QuestionStat vrpQS, XElement vrpQuestionElement, XDocument vrpAnswers) {
            // Descendants finds every answer element, at any depth, whose tag equals the
            // question's name attribute. Each text value becomes its own entry with only Answer
            // set. The caller must already have created vrpQS.Answers.
            foreach (string vrlAnswer in vrpAnswers.Descendants(vrpQuestionElement.Attribute("name").Value).Select(a => (string)a.Value)) {
                ClE_AnswersStat vrlAnswers = new ClE_AnswersStat();
                vrlAnswers.Answer = vrlAnswer;
                vrpQS.Answers.Add(vrlAnswers);
            }
            return vrpQS;
        }

        internal static ClE_QuestionStat NumericResult(ClE_QuestionStat vrpQS, XElement vrpQuestionElement, XDocument vrpAnswers) {
            // Each child of the question element is one option. Example: question name "q1" with
            // options <o1>Yes</o1><o2>No</o2>, and answers <q1 value="o1"/> twice and <q1
            // value="o2"/> once, gives Key o1/Name Yes/Count 2 and Key o2/Name No/Count 1.
            foreach (XElement vrlOption in vrpQuestionElement.Elements()) {
                ClE_AnswersStat vrlAnswers = new ClE_AnswersStat();
                vrlAnswers.Key = Convert.ToString(vrlOption.Name);
                vrlAnswers.Name = vrlOption.Value;
                IEnumerable<XElement> vrlAnswerElements = vrpAnswers.Descendants(vrpQuestionElement.Attribute("name").Value);
                // An answer element without a value attribute casts to null and matches no option.
                // The query is lazy, so each Count scans the whole answers document.
                vrlAnswers.Count = (from vrpAnswer in vrlAnswerElements
                                where (string)vrpAnswer.Attribute("value") == Convert.ToString(vrlOption.Name)
                                select vrpAnswer).Count();
                vrpQS.Answers.Add(vrlAnswers);
            }
            return vrpQS;
        }

        /// <summary>
        /// Always adds exactly two entries, keyed "&lt;name&gt; 0" and "&lt;name&gt; 1", both named
        /// with the question's desc. The (int) casts require every matching answer element to carry
        /// an integer value attribute. Values other than 0 and 1 are counted in neither entry.
        /// </summary>
        internal static ClE_QuestionStat BoolResult(ClE_QuestionStat vrpQS, XElement vrpQuestionElement, XDocument vrpAnswers) {
            IEnumerable<XElement> vrlAnswerElements = vrpAnswers.Descendants(vrpQuestionElement.Attribute("name").Value);

            ClE_AnswersStat vrlZero = new ClE_AnswersStat();
            vrlZero.Key = vrpQuestionElement.Attribute("name").Value + " 0";
            vrlZero.Name = vrpQuestionElement.Attribute("desc").Value;
            vrlZero.Count = (from vrpAnswer in vrlAnswerElements
                         where (int)vrpAnswer.Attribute("value") == 0
                         select vrpAnswer).Count();
            vrpQS.Answers.Add(vrlZero);

            ClE_AnswersStat vrlOne = new ClE_AnswersStat();
            vrlOne.Key = vrpQuestionElement.Attribute("name").Value + " 1";
            vrlOne.Name = vrpQuestionElement.Attribute("desc").Value;
            vrlOne.Count = (from vrpAnswer in vrlAnswerElements
                         where (int)vrpAnswer.Attribute("value") == 1
                         select vrpAnswer).Count();
            vrpQS.Answers.Add(vrlOne);

            return vrpQS;
        }

        /// <summary>
        /// Anketin soruları için istatistikler oluşturulur.
        /// </summary>
        internal static List<ClE_QuestionStat> GenerateStatistics(int vrpSurveyId) {
            try {
                // The survey's XML must have questions as the direct children of its root, each
                // with name and desc attributes, because both are read without null checks.
                ClE_Survey vrlSurvey = ClM_Survey.GetSurvey(vrpSurveyId);

                List<ClE_QuestionStat> vrlResults = new List<ClE_QuestionStat>();

                string vrlAnswerXmlString = GenerateAnswersXML(vrpSurveyId);
                XDocument vrlAnswers = XDocument.Parse(vrlAnswerXmlString);
                //Anket xmli ayrıştırılır.
                XDocument vrlQuestions = XDocument.Parse(vrlSurvey.XML);
                foreach (XElement vrlQuestionElement in vrlQuestions.Root.Elements()) {
                    ClE_QuestionStat vrlQS = new ClE_QuestionStat();
                    vrlQS.Key = vrlQuestionElement.Attribute("name").Value;
                    vrlQS.Question = vrlQuestionElement.Attribute("desc").Value;

                    // select and radio share the option counting, checkbox counts 0 and 1, and
                    // text and textarea list the raw answers. An element with any other tag is
                    // still added, with Key and Question set but Answers and Type left unset.
                    switch (Convert.ToString(vrlQuestionElement.Name)) {
                        case "select":
                            // The list is created here because the helpers only add to
                            // vrpQS.Answers.
                            vrlQS.Answers = new List<ClE_AnswersStat>();
                            vrlQS.Type = "select";
                            vrlQS = NumericResult(vrlQS, vrlQuestionElement, vrlAnswers);
                            break;
                        case "radio":
                            vrlQS.Answers = new List<ClE_AnswersStat>();
                            vrlQS.Type = "radio";
                            vrlQS = NumericResult(vrlQS, vrlQuestionElement, vrlAnswers);
                            break;
                        case "checkbox":
                            vrlQS.Answers = new List<ClE_AnswersStat>();
                            vrlQS.Type = "checkbox";
                            vrlQS = BoolResult(vrlQS, vrlQuestionElement, vrlAnswers);
                            break;
                        case "text":
                            vrlQS.Answers = new List<ClE_AnswersStat>();
                            vrlQS.Type = "text";
                            vrlQS = TextResult(vrlQS, vrlQuestionElement, vrlAnswers);
                            break;
                        case "textarea":
                            vrlQS.Answers = new List<ClE_AnswersStat>();
                            vrlQS.Type = "textarea";
                            vrlQS = TextResult(vrlQS, vrlQuestionElement, vrlAnswers);
                            break;
                    }
                    vrlResults.Add(vrlQS);
                }
                return vrlResults;
            } catch {
                throw;
            }
        }

        /// <summary>
        /// Diziler içerisinde liste şeklinde sonuçların cevaplarının tarihleri ile birlikte saklanması
        /// </summary>
        internal static List<List<ClE_AnswersStat>> GetAnswers(int vrpSurveyId) {
            // Produces one inner list per stored answer row and one item per direct child of that
            // row's answer XML, in document order. Each Answer must be a single-rooted XML string,
            // otherwise XDocument.Parse throws and the exception is rethrown to the caller.
            try {
                List<List<ClE_AnswersStat>> vrlAnswers = new List<List<ClE_AnswersStat>>();
                foreach (ClE_SurveyResult vrlResult in SurveyAnswersList(vrpSurveyId)) {
                    List<ClE_AnswersStat> vrlItems = new List<ClE_AnswersStat>();
                    foreach (XElement vrlAnswer in XDocument.Parse(vrlResult.Answer).Root.Elements()) {
                        ClE_AnswersStat vrlNew = new ClE_AnswersStat {
                            RealistaionDate = vrlResult.Realisation,
                            Key = vrlAnswer.Name.ToString()
                        };
                        // select, radio and checkbox answers keep their choice in the value
                        // attribute. Text answers have no such attribute, so the element's text is
                        // used instead.
                        if (vrlAnswer.Attribute("value") != null) {
                            vrlNew.Answer = vrlAnswer.Attribute("value").Value;
                        } else {
                            vrlNew.Answer = vrlAnswer.Value;
                        }
                        vrlItems.Add(vrlNew);
                    }
                    vrlAnswers.Add(vrlItems);
                }
                return vrlAnswers;
            } catch {
                throw;
            }
        }

        /// <summary>
        /// Export CSV
        /// </summary>
        internal static void ExportCSV(string vrpPath, List<List<ClE_AnswersStat>> vrpAnswers) {
            // Writes the Keys of the first list as the header, then one line of Answers per list,
            // with each field followed by ";". Example: Keys q1,q2 with answers o1,hi give
            // "q1;q2;" then "o1;hi;". An empty outer list writes an empty file.
            try {
                StringBuilder vrlCSV = new StringBuilder();
                for (int i = 0; i < vrpAnswers.Count; i++) {
                    List<ClE_AnswersStat> vrlCol = vrpAnswers[i];
                    // The header is written only once. Later lists are written under it in their
                    // own order, even if their keys differ.
                    if (i == 0) {
                        foreach (ClE_AnswersStat vrlColumn in vrlCol) {
                            vrlCSV.Append(vrlColumn.Key + ";");
                        }
                        vrlCSV.Append(Environment.NewLine);
                    }
                    foreach (ClE_AnswersStat vrlColumn in vrlCol) {
                        vrlCSV.Append(vrlColumn.Answer + ";");
                    }
                    vrlCSV.Append(Environment.NewLine);
                }
                // File.WriteAllText overwrites any existing file, and Encoding.UTF8 writes a byte
                // order mark at the start.
                System.IO.File.WriteAllText(vrpPath, vrlCSV.ToString(), Encoding.UTF8);
            } catch {
                throw;
            }
        }
        #endregion
    }
}
