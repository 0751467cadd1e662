/*
 * Holds plain data for a competition: its texts, banner URL, end time and language, plus the
 * current user's submission, which links a design id to a description.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class CompetitionDetails
{
	public int id;
	public string title;
	public string description;
	public string banner_url;
	public DateTime end_time;
	public string tips;
	public string subject;
    public string subjectExt;
	public string jury;
	public string prize;
	public string termsAndConditions;
	public string email_title;
	public string language;
	public CompetitionSubmission userSubmission;
}

public class CompetitionSubmission
{
	public int id;
	public string design_id;
	public string submission_description;
}
