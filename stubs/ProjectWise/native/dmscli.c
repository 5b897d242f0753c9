/* ProjectWise replacement: libdmscli.so, the native part of the client library that the add-in
   imports as dmscli.dll. The answer comes from the managed replacement (PWWrapper), which
   registers its handler when its type initializes. */

typedef int (*dmscli_up_to_date_handler)(int projectId, int documentId);

static dmscli_up_to_date_handler upToDateHandler;

void dmscli_setUpToDateHandler(dmscli_up_to_date_handler handler)
{
    upToDateHandler = handler;
}

int aaApi_IsDocumentCopyUpToDate(int projectId, int documentId)
{
    return upToDateHandler ? upToDateHandler(projectId, documentId) : 0;
}
