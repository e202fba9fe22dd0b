/*
 * Plain data classes for surveys and their statistics. ClE_QuestionStat holds a question with its
 * key, its type and a list of ClE_AnswersStat, each of which pairs an answer with a count and a
 * date. ClE_Survey carries the survey XML with its visit and customer ids. ClE_SurveyResult holds
 * one answer with its device, user and customer ids.
 */
using System;
using System.Collections.Generic;

namespace telsaVan.Entity
{
    public class ClE_AnswersStat
    {
        public string Name { get; set; }
        public string Key { get; set; }
        public int Count { get; set; }
        public string Answer { get; set; }
        public DateTime RealistaionDate { get; set; }
    }

    public class ClE_Survey
    {
        public string XML { get; set; }
        public int Id { get; set; }
        public int VisitId { get; set; }
        public int CustomerId { get; set; }
        public DateTime RealisationDate { get; set; }
        public string Note { get; set; }
        public string Name { get; set; }
    }

    public class ClE_SurveyResult
    {
        public int SurveyId { get; set; }
        public string Answer { get; set; }
        public DateTime Realisation { get; set; }
        public string Note { get; set; }
        public int DeviceId { get; set; }
        public int UserId { get; set; }
        public int CustomerId { get; set; }
    }

    public class ClE_QuestionStat
    {
        public string Question { get; set; }
        public string Key { get; set; }
        public string Type { get; set; }
        public List<ClE_AnswersStat> Answers { get; set; }
    }
}
