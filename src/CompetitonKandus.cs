/*
 * Fetches competition data for two callers through one singleton: each public load passes an
 * environment string down a chain of queued requests, and the success handler of each request
 * queues the next one. The environment string picks the last branch. "Competition" stores the
 * running jalbevik in CurrentJalbevik, while "Competition_leaderboard" stores the first
 * placement's header and the raw top-score JSON. Results stay in the shared properties, so callers
 * read them once their callback has fired.
 */
using System;
using System.Collections.Generic;
using GalnoVo;

/// <summary>
/// Singleton whose loads chain requests: tabs, then placements, then headers, then either jalbevik
/// data or top scores. The callback runs only at the end of a chain, so a failed step, an empty tab
/// list or no running competition means it never runs.
/// </summary>
public class CompetitonKandus
{
	private static readonly CompetitonKandus instance = new CompetitonKandus();

	private string leaderboardJson = string.Empty;

	private CompetitonKandus()
	{
	}

	public static CompetitonKandus I{
		get {
			return instance;
		}
	}

	public delegate void OnLoadingFinishedDelegate();

	public ApiDataJalbevik CurrentJalbevik { get; set; }

	public ApiDataJalbevikHeader LeaderboardJalbevikHeader{ get; set; }

	public string LeaderboardJson { 
		get { return leaderboardJson; }
		set{ leaderboardJson = value; }
	}

	public void LoadCurrentJalbevik(OnLoadingFinishedDelegate callback){
		LoadTabs("Competition", callback);
	}

	public void LoadLeaderboardJalbevik(OnLoadingFinishedDelegate callback){
		LoadTabs("Competition_leaderboard", callback);
	}

	private void LoadTabs(string environment, OnLoadingFinishedDelegate callback){
		RequestQueue.I.AddRequest (ApiRequest.DiscoveryTabs((request, response) => {
			if (response != null && response.IsSuccess) {
				List<ApiDataTab> tabList = ApiDataTab.Create (response.DataAsText);
				if (tabList.Count > 0) {
					// Only the first tab is used; any other tabs are ignored.
					LoadKandus (tabList[0].url, 1, 1000, environment, callback);
				}
			}
		}, environment, 50), false);
		RequestQueue.I.Send ();
	}

	private void LoadKandus(string tabUrl, int pageNum, int amount, string environment, OnLoadingFinishedDelegate callback){
		// The offset is (pageNum - 1) * amount, so page 1 of 1000 starts at 0 and page 3 would
		// start at 2000.
		RequestQueue.I.AddRequest(ApiRequest.TabPlacements((request, response) => {
			if (response != null && response.IsSuccess) {
				List<ApiDataPlacement> kandus = ApiDataPlacement.Create (response.DataAsText);
				LoadKandusData (kandus, environment, callback);
			}
		}, tabUrl, "-weight", amount, (pageNum - 1) * amount), false);
		RequestQueue.I.Send ();
	}

	private void LoadKandusData(List<ApiDataPlacement> placementList, string environment, OnLoadingFinishedDelegate callback){
		RequestQueue.I.AddRequest (ApiRequest.JalbevikHeaders ((request, response) => {
			if (response != null && response.IsSuccess) {
				List<ApiDataJalbevikHeader> headerList = ApiDataJalbevikHeader.Create(response.DataAsText);
				// Each placement matches its own header from the list before either branch reads
				// placement.jalbevikHeader.
				foreach(ApiDataPlacement placement in placementList){
					placement.InitJalbevikHeader (headerList);
				}
				if (environment.Equals ("Competition")) {
					foreach(ApiDataPlacement placement in placementList){
						// Start is inclusive and end is exclusive; the first placement whose
						// window contains the current UTC time wins, and break keeps a second
						// chain from starting.
						if (placement.jalbevikHeader != null && DateTime.UtcNow >= placement.jalbevikHeader.competitionStartOn && DateTime.UtcNow < placement.jalbevikHeader.competitionEndOn) {
							CurrentJalbevik = ApiDataJalbevik.Create (placement.jalbevikHeader);
							// LoadProjectMeta reads CurrentJalbevik.header.url, so CurrentJalbevik must
							// be set first.
							LoadProjectMeta (callback);
							break;
						}
					}
				} else if (environment.Equals ("Competition_leaderboard")) {
					// An empty placement list ends the chain without running the callback.
					if (placementList.Count > 0) {
						LeaderboardJalbevikHeader = placementList [0].jalbevikHeader;
						BestHTTP.HTTPRequest leaderRequest = ApiRequest.GetTopLeaderboardScores ((request_, response_) => {
							if (response_ != null && response_.IsSuccess) {
								LeaderboardJson = response_.DataAsText;
							}
							// Unlike the earlier steps, this callback runs even when the score
							// request fails, and LeaderboardJson then keeps its previous value.
							if (callback != null) {
								callback ();
							}
						},I.LeaderboardJalbevikHeader,10);
						RequestQueue.I.AddRequest (leaderRequest, false);
						RequestQueue.I.Send ();
					}
				}
			}

		}, placementList), false);
		RequestQueue.I.Send ();
	}

	private void LoadProjectMeta(OnLoadingFinishedDelegate callback){
		var request = ApiRequest.JalbevikData ((req, resp) => {
			if (resp != null && resp.IsSuccess) {
				// On failure CurrentJalbevik keeps the header-only version.
				CurrentJalbevik = ApiDataJalbevik.Create (resp.DataAsText);
			}
			// The callback runs whether or not the data request succeeded.
			if(callback != null){
				callback();
			}
		}, CurrentJalbevik.header.url);
		RequestQueue.I.AddRequest (request, false);
		RequestQueue.I.Send ();
	}
}
