<%@ WebHandler Language="C#" Class="Segments_AllSeg_ClientSearch" %>
